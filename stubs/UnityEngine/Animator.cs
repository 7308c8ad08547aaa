// Stand-in for UnityEngine.Animator (Unity engine): only the name hash is used.
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// Unity's hash of a name: the CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return unchecked((int)~crc);
		}
	}
}
