/// <summary>
/// Events of the UI event bus that are not the HUD's.
/// </summary>
public enum UIEventType
{
    ShowUILoading,
    UpdateUIDownloadSliderArgs,
    UpdateUIDownloadSliderArgs_2,
    UpdateUILoadTarget,
}
