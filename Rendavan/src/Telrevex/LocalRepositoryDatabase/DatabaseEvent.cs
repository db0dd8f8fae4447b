namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// Reports that current of total packages of the repository database have been read.
	/// </summary>
	public delegate void DatabaseEvent(int total, int current);
}
