// Stand-in for Mono.Android's Java bindings: Java.Lang.Object (the base of every bound Java class),
// Java.IO.File, and the namespaces Java.Net and Java.Sql (the app only imports them).
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public virtual void Dispose() { }
	}

	public interface ICharSequence
	{
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; private set; }
		public string AbsolutePath { get { return System.IO.Path.GetFullPath(Path); } }
		public bool Exists() { return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path); }
		public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
		public bool SetReadable(bool readable, bool ownerOnly) { return Exists(); }
		public override string ToString() { return Path; }
	}
}

namespace Java.Net
{
	/// <summary>Only here so that the namespace exists (FileUtil.cs imports it).</summary>
	public sealed class URL : Java.Lang.Object
	{
		URL() { }
	}
}

namespace Java.Sql
{
	/// <summary>Only here so that the namespace exists (RatingViewRenderer.cs imports it).</summary>
	public sealed class Timestamp : Java.Lang.Object
	{
		Timestamp() { }
	}
}
