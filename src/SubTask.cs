/// <summary>
/// One chapter of a story task: the shop to reach (ats_pstoreid) and how near to come.
/// </summary>
public class SubTask
{
    public int id;
    public int ats_pstoreid;
    public int ats_distance;
    public int joining;
    public string ats_name;
    public string ats_pic;
    public bool ats_lastchapter;
    public string ats_audio_url;

    public void PlayBgMusic()
    {
        Sound.Instance.PlayBgMusic(ats_audio_url);
    }

    public LBSPoi GetTargetPoi()
    {
        return Tenants.Instance.tenants.Get(ats_pstoreid);
    }
}
