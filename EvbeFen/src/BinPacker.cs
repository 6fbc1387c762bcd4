/*
 * Groups items of given sizes into bins of a fixed byte capacity using first-fit decreasing. The
 * base class checks the byte capacity, the per-bin item limit and the bin count limit, and exposes
 * them to subclasses. FirstFitDecreasingPacker gathers items through Add and only arranges them
 * when Pack is called. Pack places each item, largest first, into the earliest bin that has both
 * enough free bytes and a free item slot. If no bin fits, it opens a new bin while the bin count
 * allows it; otherwise the item appears in no bin of the result.
 */
using System;
using System.Linq;

abstract class BinPacker<T>
{
	/// <summary>
	/// Pairs an item with its size in bytes. Weight is both the sort key and the amount it takes
	/// from a bin's capacity.
	/// </summary>
	protected struct WeightedItem
	{
		private readonly T      defaultValue;
		private readonly int    compatibilityLevel;

		public T                        Value       => defaultValue;
		public int                      Weight      => compatibilityLevel;

		public WeightedItem(T _DefaultValue, int _CompatibilityLevel)
		{
			defaultValue = _DefaultValue;
			compatibilityLevel = _CompatibilityLevel;
		}
	}

	/// <summary>
	/// Add does not check Free or the item count, so callers must test both first, as Pack does.
	/// Free is Capacity minus the sizes added so far.
	/// </summary>
	protected class Bin
	{
		private readonly System.Collections.Generic.List<T> cellValues;
		private readonly int                                sizeLimit;
		private          int                                totalSize;

		public System.Collections.Generic.IReadOnlyList<T> Items            => cellValues;
		public int                                          Used             => totalSize;
		public int                                          Free             => sizeLimit - totalSize;
		public int                                          Capacity         => sizeLimit;

		public Bin(int _SizeLimit)
		{
			cellValues  = new System.Collections.Generic.List<T>();
			totalSize   = 0;
			sizeLimit   = _SizeLimit;
		}

		public void Add(T Content, int dataLength)
		{
			cellValues.Add(Content);
			totalSize += dataLength;
		}

		public T[] ToArray()
		{
			return cellValues.ToArray();
		}
	}

	/// <summary>
	/// Returns a negative value when the first weight is smaller, so sorting with it puts the
	/// smallest item first.
	/// </summary>
	protected class AscendingWeightComparer : System.Collections.Generic.IComparer<WeightedItem>
	{
		public int Compare(WeightedItem _cellDataBytes, WeightedItem cellDataString)
		{
			return _cellDataBytes.Weight - cellDataString.Weight;
		}
	}

	/// <summary>
	/// Reverses the operands of the ascending comparer, so List.Sort puts the heaviest item first.
	/// </summary>
	protected class DescendingWeightComparer : System.Collections.Generic.IComparer<WeightedItem>
	{
		public int Compare(WeightedItem _cellDataBytes, WeightedItem cellDataString)
		{
			return cellDataString.Weight - _cellDataBytes.Weight;
		}
	}

	private readonly int applicationDataOffset;
	private readonly int applicationDataRegions;
	private readonly int dataRegionsMaximumByteLength;
	/// <summary>
	/// Passes int.MaxValue for items per bin and for bin count, so only the byte capacity limits
	/// packing.
	/// </summary>
	public BinPacker(int _DataRegionsMaximumByteLength)
		: this(_DataRegionsMaximumByteLength, int.MaxValue, int.MaxValue)
	{
	}

	public BinPacker(int _DataRegionsMaximumByteLength, int sceApplicationDataOffset, int sceApplicationDataRegions)
	{
		if (_DataRegionsMaximumByteLength <= 0)
			throw new ArgumentOutOfRangeException(nameof(_DataRegionsMaximumByteLength), "Cannot set a data length size <= 0");

		if (sceApplicationDataOffset <= 0)
			throw new ArgumentOutOfRangeException(nameof(sceApplicationDataOffset), "Cannot allow a size <= 0 (parameter name: " + nameof(sceApplicationDataOffset) + ")");

		if (sceApplicationDataRegions <= 0)
			throw new ArgumentOutOfRangeException(nameof(sceApplicationDataRegions), "Cannot allow a count <= 0 (parameter name: " + nameof(sceApplicationDataRegions) + ")");

		applicationDataOffset = sceApplicationDataOffset;
		applicationDataRegions = sceApplicationDataRegions;
		dataRegionsMaximumByteLength = _DataRegionsMaximumByteLength;
	}

	public abstract void Add(T decodedData, int cellDataBytes);

	public abstract T[][]               Pack();

	protected int MaxItemsPerBin
	{ 
		get 
		{ 
			return applicationDataOffset; 
		} 
	}

	protected int MaxBinCount
	{ 
		get 
		{ 
			return applicationDataRegions; 
		} 
	}

	protected int BinCapacity
	{ 
		get 
		{ 
			return dataRegionsMaximumByteLength; 
		} 
	}
}

class FirstFitDecreasingPacker<T> : BinPacker<T>
{
	private readonly System.Collections.Generic.List<WeightedItem> storedCells           = new System.Collections.Generic.List<WeightedItem>();

	public FirstFitDecreasingPacker(int _DataRegionsMaximumByteLength)  : base(_DataRegionsMaximumByteLength)
	{
	}

	public FirstFitDecreasingPacker(int _DataRegionsMaximumByteLength, int sceApplicationDataOffset, int sceApplicationDataRegions) : base(_DataRegionsMaximumByteLength, sceApplicationDataOffset, sceApplicationDataRegions)
	{
	}

	public override void Add(T cellValue, int dataLength)
	{
		// Rejecting anything larger than one bin guarantees that every accepted item fits into a
		// freshly opened empty bin.
		if (dataLength > BinCapacity)
			throw new ArgumentOutOfRangeException(nameof(dataLength), StringTable.GetString(14239));

		storedCells.Add(new WeightedItem(cellValue, dataLength));
	}

	public override T[][] Pack()
	{
		var branches = new System.Collections.Generic.List<Bin>();

		// Sorts the stored list in place and keeps it, so a later Pack call repacks every item
		// added so far. List.Sort does not keep the order of items with equal weight.
		storedCells.Sort(new DescendingWeightComparer());
		foreach (var cellValue in storedCells)
		{
			var fit = false;

			// Bins are scanned in creation order, and the first one with room takes the item
			// (first fit).
			foreach (var line in branches)
			{
				if (line.Items.Count >= this.MaxItemsPerBin)
					continue;
				if (line.Free < cellValue.Weight)
					continue;

				line.Add(cellValue.Value, cellValue.Weight);
				fit = true;
				break;
			}

			// With capacity 10 and weights 3,6,4,5, the sorted order is 6,5,4,3. 6 opens bin A
			// (free 4) and 5 opens bin B (free 5). 4 fills A to 0 and 3 goes to B (free 2), giving
			// [[6,4],[5,3]].
			if (!fit && branches.Count < this.MaxBinCount)
			{
				var newLine = new Bin(BinCapacity);
				branches.Add(newLine);
				newLine.Add(cellValue.Value, cellValue.Weight);
			}
		}

		// Each bin becomes its own array in the order the bins were opened.
		var result = new T[branches.Count][];

		for (int i = 0; i < branches.Count; i++)
			result[i] = branches[i].ToArray();

		return result;
	}
}
