using System.Collections.Generic;

namespace Engine.Config
{
	/// <summary>
	/// The variants of a config that an experiment chooses between; variant 0 is the default and
	/// a variant the list doesn't hold falls back to it.
	/// </summary>
	public class ExperimentalConfig<T>
	{
		public ExperimentalConfig(List<T> variants)
		{
			Variants = variants ?? new List<T>();
		}

		public List<T> Variants { get; private set; }
		public int CurrentVariant { get; private set; }

		public T Current
		{
			get { return Variants.Count > 0 ? Variants[CurrentVariant] : default(T); }
		}

		public void SetVariant(int variant)
		{
			CurrentVariant = (variant >= 0 && variant < Variants.Count) ? variant : 0;
		}
	}
}
