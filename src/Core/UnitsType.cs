namespace zalraRen.Core
{
	/// <summary>
	/// Distance units; stored in preferences by name.
	/// </summary>
	public enum UnitsType
	{
		Metric,
		English
	}

	/// <summary>
	/// GPS coordinate formats, in the order of GpsUnits.GetDisplayOptions; stored in preferences by name.
	/// </summary>
	public enum GPSUnitsType
	{
		Simple,
		Hemisphere_D,
		Hemisphere_D_M,
		Hemisphere_D_M_S
	}

	public enum LocationAccuracy
	{
		GOOD,
		AVERAGE,
		POOR
	}
}
