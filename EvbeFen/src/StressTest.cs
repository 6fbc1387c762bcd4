/*
 * Feeds random buffers of doubling sizes to the channel's VerifyPacket and stops at the first
 * rejection. Each size gets 250 packets, each paired with a control byte. The Random is seeded
 * with 0, so every run sends the same byte sequence.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using RestSharp;
using EvbeFen.WebApi;

internal class StressTest
{
    private readonly SecureChannel channel;

    public StressTest(SecureChannel rsp)
    {
        channel = rsp;
    }

    public async Task<bool> RunAsync(IProgress<int> pro = null)
    {
        return await Task.Run(() =>
        {
            var rnd = new Random(0);
            if (pro != null)
                pro.Report(0);
            int n = 8;
            const int batchLen = 250;
            int step = 0;
            // Sizes run 8, 16, 32, and so on up to 2048, since the next size, 4096, exceeds 2250.
            // That makes 9 sizes × 250 = 2250 successes, which matches the divisor, so progress
            // reaches exactly 100.
            while (n <= (2030 + 220))
            {
                if (!Attempt1CpdDownload(rnd, n, batchLen,
                    () =>
                    {
                        step++;
                        if (pro != null)
                            pro.Report(100*step/2250);
                    }))
                    return false;

                n = n * 2;
            }
            return true;
        });
    }

    private bool Attempt1CpdDownload(Random rnd, int len, int batchLen, Action onSuccess)
    {
        var buffer = new byte[len];
        byte value1 = 1;

        for (var batchIndex = 0; batchIndex < batchLen; batchIndex++)
        {
            rnd.NextBytes(buffer);

            if (!channel.VerifyPacket(buffer, value1))
                return false;
            
            onSuccess();

            // From 1, shifting gives 2, 4 … 0x80, which jumps to 0x03. The table then steers the
            // byte through a closed cycle that ends at 0xA8 and returns to 1, so the shift never
            // carries a value past 255.
            switch (value1)
            {
                case 0x80:
                    value1 = 0x03;
                    break;
                case 0x90:
                    value1 = 0x15;
                    break;
                case 0xA0:
                    value1 = 0x09;
                    break;
                case 0xA8:
                    value1 = 0x01;
                    break;
                case 0xC0:
                    value1 = 0x07;
                    break;
                case 0xE0:
                    value1 = 0x0F;
                    break;
                case 0xF0:
                    value1 = 0x05;
                    break;
                default:
                    value1 <<= 1;
                    break;
            }

            // Sleeps follow batchIndex % 30, with the values 0–4 turned into 0, so each pause is
            // either none or 5–29 ms.
            var msec = batchIndex % 30;
            if (msec < 5)
                msec = 0;

            Thread.Sleep(msec);
        }
        return true;
    }
}
