/// <summary>
/// Saves, loads and deletes one stored value; T must be a reference type.
/// </summary>
interface IPersistence<T> where T : class
{
	void Save(T value);
	T Load();
	void Delete();
}
