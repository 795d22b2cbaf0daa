/// <summary>
/// the data a PrefabTableView shows; the cells cast DataSource to the list they know.
/// </summary>
public interface PrefabTableViewDataSource {
	object DataSource { get; }
}
