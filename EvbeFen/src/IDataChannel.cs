/// <summary>
/// Contract for a channel that registers names, resolves each to a ReadResult, and reports its
/// state.
/// </summary>
internal interface IDataChannel {
	void Register(string name);
	ReadResult Resolve(string name);
	bool IsAvailable();
	bool IsEnabled();
	bool IsClosed();
}
