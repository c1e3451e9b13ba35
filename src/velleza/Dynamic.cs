using System.Collections;

namespace velleza
{
	public class Dynamic : Map<string, object>
	{
		public Dynamic AddAll(IDictionary other)
		{
			if (other != null) {
				foreach (DictionaryEntry e in other) this[(string)e.Key] = e.Value;
			}
			return this;
		}

		public Dynamic Clone()
		{
			return new Dynamic().AddAll(this);
		}

		public override string ToString()
		{
			return Json.stringify(this);
		}
	}
}
