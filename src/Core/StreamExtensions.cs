/*
 * Copies a stream from its current position to its end, 16 KB at a time, into a new byte array.
 */
using System.Linq;
using System.IO;

namespace zalraRen.Core {
	public static class StreamExtensions {
		public static byte[] ReadFully (this Stream input)
		{
			byte[] buffer = new byte[16*1024];
			using (MemoryStream ms = new MemoryStream()) 
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}
	}
}
