/// <summary>
/// One prize of a story task.
/// </summary>
public class TaskPrize : PrizeItem
{
    public int id;
    public int atp_type;
    public string atp_name;
    public double atp_money;
    public int atp_counts;
    public string atp_pic;

    public string icon { get { return atp_pic; } }
    public string name { get { return atp_name; } }
    public int count { get { return atp_counts; } }
}
