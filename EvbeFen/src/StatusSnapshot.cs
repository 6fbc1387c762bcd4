using System;

/// <summary>
/// A value type, so copies returned by GetStatus do not follow later changes.
/// </summary>
internal struct StatusSnapshot : IEquatable<StatusSnapshot>
{
	public DataSource PrimaryState
	{
		readonly get
		{
			return this.primaryState;
		}
		set
		{
			this.primaryState = value;
		}
	}

	public PollMode SecondaryState
	{
		readonly get
		{
			return this.secondaryState;
		}
		set
		{
			this.secondaryState = value;
		}
	}

	/// <summary>
	/// Two snapshots are equal only when both the data source and the poll mode match.
	/// </summary>
	public bool Equals(StatusSnapshot other)
	{
		bool flag = other.PrimaryState != this.PrimaryState;
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			bool flag2 = other.SecondaryState != this.SecondaryState;
			if (flag2)
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		return result;
	}

	private DataSource primaryState;

	private PollMode secondaryState;
}
