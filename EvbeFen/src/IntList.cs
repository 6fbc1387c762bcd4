/*
 * Keeps a growable list of ints in an array that Add doubles when full, so ToArray copies only the
 * first Count slots.
 */
using System;

internal class IntList
{
    private int[] items;
    private int count;

    public int Count
    {
        get
        {
            return count;
        }
    }

    public int this[int index]
    {
        get
        {
            return items[index];
        }
    }

    public IntList()
    {
        items = new int[16];
    }

    public int Add(int value)
    {
        if (count == items.Length)
        {
            int[] copy = new int[count * 2];
            Array.Copy(items, 0, copy, 0, count);
            items = copy;
        }
        items[count] = value;
        // Returns the slot the value landed in, for example 0 on the first Add, then advances
        // count.
        return count++;
    }

    public int[] ToArray()
    {
        int[] copy = new int[count];
        Array.Copy(items, 0, copy, 0, count);
        return copy;
    }
}
