/// <summary>
/// Called when a picture task ends, with the task (success tells whether the picture came).
/// </summary>
public delegate void OnWebPicDownload(WebPicDownloadTask task);
