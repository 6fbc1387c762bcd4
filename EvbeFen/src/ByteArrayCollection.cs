/*
 * Counts how many entries of a mixed object list are byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;

internal class ByteArrayCollection
{
    public List<object> Items { get; set; } = new List<object>();

    public int ByteArrayCount
    {
        get
        {
            return Items.Count(item => item is byte[]);
        }
    }
}
