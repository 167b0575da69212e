/*
 * Stores one object as a JSON text file using Unity's JsonUtility. Load returns null when the file
 * is missing or cannot be read or parsed. Save logs write errors, and Delete ignores failures.
 */
using System.IO;
using UnityEngine;

internal class FilePersistence<T> : IPersistence<T> where T : class
{
	private string directory;

	private string path;

	public FilePersistence(string directory, string filename)
	{
		this.directory = directory;
		path = Path.Combine(directory, filename);
	}

	public void Save(T value)
	{
		// Directory creation sits outside the try, so its exceptions reach the caller.
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}
		try
		{
			string contents = JsonUtility.ToJson(value);
			File.WriteAllText(path, contents);
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
	}

	public T Load()
	{
		if (!File.Exists(path))
		{
			return null;
		}
		try
		{
			string contents = File.ReadAllText(path);
			return JsonUtility.FromJson<T>(contents);
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	public void Delete()
	{
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
			}
			catch (System.Exception)
			{
			}
		}
	}
}
