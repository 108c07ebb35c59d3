// Stand-in for Graph Maker (WMG_*): nothing is drawn; a graph keeps its axes and series, a series takes its points
// (the Vector2 each data provider holds) from its data source.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class WMG_Axis_Graph : MonoBehaviour
{
	public float xAxisMaxValue;
	public int xAxisNumTicks;
	public float yAxisMaxValue;
	public float yAxisMinValue;
	public int yAxisNumTicks;
	private readonly List<WMG_Series> series = new List<WMG_Series>();

	public WMG_Series addSeries()
	{
		Transform child = new GameObject("Series" + (series.Count + 1)).transform;
		child.parent = transform;
		WMG_Series added = child.gameObject.GetComponent<WMG_Series>();
		series.Add(added);
		return added;
	}

	// The y axis grows to hold every point.
	public void Refresh()
	{
		foreach (WMG_Series one in series)
		{
			foreach (Vector2 point in one.pointValues)
			{
				yAxisMaxValue = Mathf.Max(yAxisMaxValue, Mathf.RoundToInt(point.y + 0.5f));
			}
		}
	}
}

public class WMG_Data_Source : MonoBehaviour
{
	internal readonly List<object> providers = new List<object>();

	public void setDataProviders<T>(List<T> dataProviders)
	{
		providers.Clear();
		foreach (T provider in dataProviders)
		{
			providers.Add(provider);
		}
	}
}

public class WMG_Series : MonoBehaviour
{
	public Color lineColor;
	public Color pointColor;
	public WMG_Data_Source realTimeDataSource;
	internal readonly List<Vector2> pointValues = new List<Vector2>();

	internal override void Attached()
	{
		realTimeDataSource = gameObject.GetComponent<WMG_Data_Source>();
	}

	public void UpdateFromDataSource()
	{
		pointValues.Clear();
		foreach (object provider in realTimeDataSource.providers)
		{
			foreach (PropertyInfo property in provider.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (property.PropertyType == typeof(Vector2))
				{
					pointValues.Add((Vector2)property.GetValue(provider));
					break;
				}
			}
		}
	}
}
