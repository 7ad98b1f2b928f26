/*
 * Merges the map points of interest published by Tenants and Boxes into one collection keyed by
 * poi_id. Start subscribes to both managers. Each of their change events removes the entries they
 * dropped, adds the new ones, and re-raises that same parameter object to this manager's
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoisDataChangedParam : DataChangedParam
{
	public PoisDataChangAct act;

	public List<LBSPoi> old_removed;
	public List<LBSPoi> new_added;
}

public class LBSPois : DataManager<LBSPois, PoisDataChangedParam>
{
	int poi_id_counter = 1;

	public ListDict<int, LBSPoi> datas { get; private set; }


	protected override void Awake()
	{
		base.Awake();

		ReSet();
	}


	public void ReSet()
	{
		datas = new ListDict<int, LBSPoi>();
		poi_id_counter = 1;
	}


	void Start()
	{
		Tenants.Instance.OnDataChanged += OnTenantsDataChanged;
		Boxes.Instance.OnDataChanged += OnBoxesDataChanged;
	}


	/// <summary>
	/// Hands out increasing ids starting at 1, restarting at 1 after ReSet.
	/// </summary>
	public int alloc_poi_id()
	{
		return poi_id_counter++;
	}


	void OnTenantsDataChanged(DataChangedParam param)
	{
		TenantsDataChangedParam p = param as TenantsDataChangedParam;

		// Removals run before additions, so a point dropped and re-added in one event stays
		// present.
		foreach (var old in p.old_removed)
		{
			datas.Remove(old.poi_id);
		}

		foreach (var added in p.new_added)
		{
			datas.Add(added, added.poi_id);
		}

		TriggerDataChanged(p);
	}


	void OnBoxesDataChanged(DataChangedParam param)
	{
		BoxesDataChangedParam p = param as BoxesDataChangedParam;

		foreach (var old in p.old_removed)
		{
			datas.Remove(old.poi_id);
		}

		foreach (var added in p.new_added)
		{
			datas.Add(added, added.poi_id);
		}

		TriggerDataChanged(p);
	}


	public LBSPoi GetPoi(int poi_id)
	{
		return datas.Get(poi_id);
	}


	public void DebugMoveAllPoiToNearby(float radius)
	{
		if (AMapLocationHelperMono.Instance.LatestLocation == null)
			return;

		var helper = AMapLocationHelperMono.Instance.LatestLocation;

		double longitude_x = helper.longitude;
		double latitude_z = helper.latitude;
		// Measures one degree of latitude and one of longitude at the current spot, so offsets can
		// be turned into degrees. If a longitude degree spans 100000 units and rand.x is 500,
		// longitude moves by 0.005.
		double distance_z = AMapLocationHelper.CalcLatLngDistance(latitude_z, longitude_x, latitude_z + 1, longitude_x);
		double distance_x = AMapLocationHelper.CalcLatLngDistance(latitude_z, longitude_x, latitude_z, longitude_x + 1);
		datas.ForEach((poi) =>
		{
			// radius is in the same unit as CalcLatLngDistance, and each point lands uniformly
			// inside that circle.
			var rand = UnityEngine.Random.insideUnitCircle * radius;
			poi.Longitude = longitude_x + rand.x / distance_x;
			poi.Latitude = latitude_z + rand.y / distance_z;
		});
	}
}
