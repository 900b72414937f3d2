/*
 * A read-only view of a blog's name, URL and description, which Blog implements and CheckIn.Blog
 * returns.
 */
namespace zalraRen.Core
{
	public interface IBlog
	{
		string Name { get; }
		string Url { get; }
		string Description { get; }
	}
}
