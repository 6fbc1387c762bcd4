/// <summary>
/// Contract with one method that maps a name string to another string.
/// </summary>
internal interface IStringMapper {
	string MapName(string name);
}
