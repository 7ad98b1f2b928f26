/*
 * Data shapes for a formula. FormulaData names a result item and lists FormulaSonData entries,
 * each with its own type, name, picture and count.
 */
using System.Collections.Generic;
using UnityEngine;
using static App;

public class FormulaSonData
{
	public int id;
	public BagItemType af_type;
	public string af_name;
	public string af_pic;
	public int afcm_counts;
}

public class FormulaData
{
	public bool debug;
	public int id;
	public BagItemType afc_type;
	public string afc_name;
	public string afc_pic;
	public int afc_counts;
	public List<FormulaSonData> sondata;
	public int keyId;
	public string afc_info;
}

public class BagFormulaDataChangedParam : DataChangedParam
{
}
