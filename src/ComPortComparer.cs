/*
 * Orders port names by the number after their first three characters, so COM2 sorts before COM10;
 * non-numeric tails fall back to string comparison.
 */
using System;
using System.Collections;

public class ComPortComparer : IComparer
{
	#region IComparer Members

	public int Compare(object x, object y)
	{
		string xx = (string) x;
		string yy = (string) y;

		string a,b;
		a = xx.Substring(3);
		b = yy.Substring(3);
		int xi, yi;
		if (int.TryParse(a, out xi) && int.TryParse(b, out yi)) {
			if (xi < yi) return -1;
			else if (xi == yi) return 0;
			else return 1;
		} else {
			return xx.CompareTo(yy);
		}
	}
	#endregion
}
