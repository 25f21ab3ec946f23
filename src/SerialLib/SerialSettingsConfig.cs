using System;

namespace SerialLib {
/// <summary>
/// A value with its display text; ToString shows First when ToStringFirst is set, else Second.
/// </summary>
public class Tuple<T1, T2> {
	public T1 First;
	public T2 Second;
	public bool ToStringFirst = true;

	public Tuple(T1 first, T2 second) {
		this.First = first;
		this.Second = second;
	}

	public override string ToString() {
		return ToStringFirst ? First.ToString() : Second.ToString();
	}
}

/// <summary>
/// The choices offered for a port's settings.
/// </summary>
public static class SerialSettingsConfig {
	public static Tuple<int, String>[] Baudrates = {
		new Tuple<int, String>(9600, "9600"),
		new Tuple<int, String>(19200, "19200"),
		new Tuple<int, String>(38400, "38400"),
		new Tuple<int, String>(57600, "57600"),
		new Tuple<int, String>(115200, "115200"),
		new Tuple<int, String>(230400, "230400"),
		new Tuple<int, String>(460800, "460800"),
		new Tuple<int, String>(921600, "921600")
	};
}
}
