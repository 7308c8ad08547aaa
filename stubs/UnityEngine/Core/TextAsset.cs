// Stand-in for UnityEngine.TextAsset (Unity engine): a text or binary file from Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];
		string content;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public TextAsset()
		{
		}

		public string text
		{
			get
			{
				if (content == null)
				{
					content = new UTF8Encoding(false).GetString(data);
					content = content.Length > 0 && content[0] == '\uFEFF' ? content.Substring(1) : content;
				}
				return content;
			}
		}

		public byte[] bytes { get { return data; } }
	}
}
