/*
 * Encrypts and decrypts one block of two 16-bit words with an add-rotate-xor round. The
 * constructor expands a four-word key into 22 round keys. TransformForward uses them in order and
 * TransformInverse in reverse, so each undoes the other for the same instance.
 */
using System;

internal class PackedBuffer : IDisposable
{
	private const int RoundCount = 22;

	public const int FormatVersion = 4;

	private bool disposed;

	private ushort[] roundKeys = new ushort[22];

	/// <summary>
	/// dut[0] is round key 0. dut[1..3] are mixed in turn, keyed by the round index, and each step
	/// yields the next round key.
	/// </summary>
	public PackedBuffer(ushort[] dut)
	{
		ushort[] array = new ushort[4];
		ushort num3 = dut[0];
		for (ushort num = 0; num < 3; num++)
		{
			array[num] = dut[1 + num];
		}
		roundKeys[0] = num3;
		for (ushort num2 = 0; num2 < 21; num2++)
		{
			ForwardRound(ref array[num2 % 3], ref num3, num2);
			roundKeys[1 + num2] = num3;
		}
	}

	public void TransformForward(ushort[] duu, ushort[] duv)
	{
		duv[0] = duu[0];
		duv[1] = duu[1];
		uint num2 = 0u;
		for (int num3 = 0; num3 < RoundCount; num3++)
		{
			// duv[1] is the rotated and added word and duv[0] the xored word. InverseRound relies
			// on this same pairing.
			ForwardRound(ref duv[1], ref duv[0], roundKeys[(int)num2]);
			num2++;
		}
	}

	public void TransformInverse(ushort[] duw, ushort[] dux)
	{
		dux[0] = duw[0];
		dux[1] = duw[1];
		uint num2 = 21u;
		for (int num3 = 0; num3 < RoundCount; num3++)
		{
			InverseRound(ref dux[1], ref dux[0], roundKeys[(int)num2]);
			num2--;
		}
	}

	private void ForwardRound(ref ushort duy, ref ushort duz, ushort dva)
	{
		duy = ByteUtils.RotateRight16(duy, 7);
		duy = (ushort)(duy + duz);
		duy = (ushort)(duy ^ dva);
		duz = ByteUtils.RotateLeft16(duz, 2);
		duz = (ushort)(duz ^ duy);
	}

	private void InverseRound(ref ushort dvb, ref ushort dvc, ushort dvd)
	{
		// Reverses ForwardRound step by step: xor then rotate right restores duz, then xor the key
		// and subtract.
		dvc = (ushort)(dvc ^ dvb);
		dvc = ByteUtils.RotateRight16(dvc, 2);
		dvb = (ushort)(dvb ^ dvd);
		dvb = (ushort)(dvb - dvc);
		dvb = ByteUtils.RotateLeft16(dvb, 7);
	}

	private static void Wipe(ushort[] dve)
	{
		for (int num = 0; num < dve.Length; num++)
		{
			dve[num] = ushort.MaxValue;
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			Wipe(roundKeys);
			disposed = true;
		}
	}

	public void Dispose()
	{
		Dispose(true);
	}
}
