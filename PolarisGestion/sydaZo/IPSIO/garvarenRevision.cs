/*
 * Holds a revision as a tick count plus an id, written as the tag "ticks-id" and read back by the
 * string constructor. Ticks 0 with Id "0" is the empty revision, tagged "0".
 */
using System;

namespace sydaZo.IPSIO
{
	public struct garvarenRevision : IComparable
	{
		public static readonly garvarenRevision Empty = new garvarenRevision(null);

		public long Ticks;
		public string Id;
		public bool IsEmpty{
		get
		{
			return Ticks == 0 && Id == "0";
		}
		}

		public string Tag{
		get
		{
			if (IsEmpty) return "0";
			return Ticks.ToString() +"-"+ Id;
		}
		}
		public DateTime Date{
		get
		{
			return new DateTime(Ticks);
		}
		}
		public string SQLDate{
		get
		{
			return Date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF");
		}
		}

		public garvarenRevision(DateTime dateTime, string id)
		{
			Ticks = dateTime.Ticks;
			Id = id;
		}

		/// <summary>
		/// Splits at the first dash, so "123-ab" gives Ticks 123 and Id "ab". A null, empty or
		/// dash-less tag, or one starting with a dash, stays empty, and unparseable ticks become 0.
		/// </summary>
		public garvarenRevision(string tag)
		{
			Ticks = 0;
			Id = "0";
			if (tag != null && tag != ""){
				int P = tag.IndexOf('-');
				if (P > 0){
					Int64.TryParse(tag.Substring(0, P), out Ticks);
					Id = tag.Substring(P+1);
				}
			}
		}

		public int CompareTo(object obj)
		{
			garvarenRevision V = (garvarenRevision)obj;
			if (V.Ticks > Ticks) return -1;
			if (V.Ticks < Ticks) return 1;
			return string.Compare(Id, V.Id);
		}

		public override string ToString() 
		{
			return string.Format("{0}//{1}", Date.ToString("r"), Id);
		}
	}
}
