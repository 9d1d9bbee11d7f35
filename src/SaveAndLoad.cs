using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers that turn values into the strings stored in the save data and back. Separators used by
/// the callers: '|' between records, '+' between fields, '=' inside attacks, '/' inside lists, so
/// none of the formats written here contains those characters (strings typed by the player aside).
/// </summary>
public static class SaveAndLoad
{
	private static StringBuilder classBuilder;
	private static bool firstClassObject;

	/// <summary>
	/// Left-pads with '0' to exactly len characters; -1 at width 2 gives "-1". A value too large
	/// (or too negative) for the width is clamped to the nearest one that fits, so the fields after
	/// it keep their offsets.
	/// </summary>
	public static string IntToFixedLengthString(int v, int len)
	{
		int max = (int)Math.Min(int.MaxValue, Math.Pow(10, len) - 1);
		int min = -(int)Math.Min(int.MaxValue, Math.Pow(10, len - 1) - 1);
		v = Math.Max(min, Math.Min(max, v));
		return v < 0 ? "-" + (-v).ToString().PadLeft(len - 1, '0') : v.ToString().PadLeft(len, '0');
	}

	/// <summary>
	/// Consecutive pieces of len characters; the last one is shorter if the string runs out.
	/// </summary>
	public static string[] SplitInFixedLengths(string s, int len)
	{
		string[] result = new string[(s.Length + len - 1) / len];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = s.Substring(i * len, Math.Min(len, s.Length - i * len));
		}
		return result;
	}

	public static string ToCompactString(this bool b)
	{
		return b ? "1" : "0";
	}

	public static string ToCompactString(this int i)
	{
		return i.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// "x,y,z" in invariant culture (shortest round-trip form, so integer coordinates come back
	/// exactly). Read back by ConvertStringToVector3.
	/// </summary>
	public static string ToCompactString(this Vector3 v)
	{
		return v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Two characters: the type digit then the hit-points digit.
	/// </summary>
	public static string ToCompactString(this UnitOutOfCombat u)
	{
		return IntToFixedLengthString((int)u.UnitType, 1) + IntToFixedLengthString(u.HitPoints, 1);
	}

	/// <summary>
	/// "1" and "True" (any case) give true; anything else gives false.
	/// </summary>
	public static bool ConvertStringToBoolean(string s)
	{
		return s == "1" || string.Equals(s, "True", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Reads the compact "x,y,z" form and the "(x, y, z)" form. Missing or unreadable parts are 0.
	/// </summary>
	public static Vector3 ConvertStringToVector3(string s)
	{
		string[] parts = s.Trim('(', ')', ' ').Split(',');
		float[] f = new float[3];
		for (int i = 0; i < 3 && i < parts.Length; i++)
		{
			float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f[i]);
		}
		return new Vector3(f[0], f[1], f[2]);
	}

	/// <summary>
	/// Parses an enum by name (or number) without throwing.
	/// </summary>
	public static bool TryParse<T>(string s, out T result) where T : struct
	{
		return Enum.TryParse<T>(s, out result);
	}

	/// <summary>
	/// Starts a record in sb; each SaveClassObject appends one field at once, '+' between fields,
	/// so the record is complete even if FinishSavingClass is never called.
	/// </summary>
	public static void StartSavingClass(StringBuilder sb)
	{
		classBuilder = sb;
		firstClassObject = true;
	}

	public static void SaveClassObject(object o)
	{
		if (!firstClassObject)
		{
			classBuilder.Append('+');
		}
		firstClassObject = false;
		classBuilder.Append(o);
	}

	public static void FinishSavingClass()
	{
		classBuilder = null;
	}

	/// <summary>
	/// The public instance properties declared on the object's own class, in declaration order,
	/// '+'-joined. Lists are '/'-joined, bools "1"/"0", Vector3 and UnitOutOfCombat compact, enums
	/// by name, null as "".
	/// </summary>
	public static string TurnClassToStringOfProperties(this object o)
	{
		PropertyInfo[] props = o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		return string.Join("+", props.OrderBy(p => p.MetadataToken).Select(p => PropertyValueToString(p.GetValue(o, null))));
	}

	private static string PropertyValueToString(object v)
	{
		if (v is bool)
		{
			return ((bool)v).ToCompactString();
		}
		if (v is Vector3)
		{
			return ((Vector3)v).ToCompactString();
		}
		if (v is UnitOutOfCombat)
		{
			return ((UnitOutOfCombat)v).ToCompactString();
		}
		if (v is IEnumerable && !(v is string))
		{
			return string.Join("/", ((IEnumerable)v).Cast<object>().Select(PropertyValueToString));
		}
		return Convert.ToString(v, CultureInfo.InvariantCulture);
	}
}
