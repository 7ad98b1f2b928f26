/// <summary>
/// Change-event argument for tenant data, adding nothing to its base.
/// </summary>
public class TenantsDataChangedParam : PoisDataChangedParam
{
}
