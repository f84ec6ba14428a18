/*
 * A count-and-length pair, equal when both values match. The == and != operators follow Equals, so
 * two nulls are equal and a null never equals a non-null instance.
 */
using System;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[Serializable]
	public class FileStats
	{
		public static bool operator ==(FileStats a, FileStats b) {
			// The casts to object compare against null without calling the overloaded operator
			// again.
			if ((object)a != null) {
				return a.Equals(b);
			}

			if ((object)b != null) {
				return b.Equals(a);
			}

			return true;
		}

		public static bool operator !=(FileStats a, FileStats b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			FileStats otherInstance = obj as FileStats;
			// Goes through the overloaded ==, where both sides being null yields true, so a null
			// or non-FileStats argument returns false here.
			if (otherInstance == (FileStats)null) {
				return false;
			}

			bool res = ((Count == otherInstance.Count) && (Length == otherInstance.Length));

			return res;
		}

		public override int GetHashCode() {
			int res = -1746416407;
			res = res * -1521134295 + Count.GetHashCode();
			res = res * -1521134295 + Length.GetHashCode();

			return res;
		}

		public long Count { get; set; }


		public long Length { get; set; }

	}
}
