/// <summary>
/// How a story chapter's event ended. TaskEnd (the server's "story finished") is the outcome CurTask handles as Finish.
/// </summary>
public enum ChapterEventResultType
{
    ReqEventRetUnsupportedEvent,
    ReqEventServerError,
    ReqEventNetworkError,
    PlayerCloseEvent,
    UnknowMsgParam,
    Finish,
    NextEvent,
    NextEventUnsupported,
    NextChapter,
    FinishEventServerError,
    FinishEventNetworkError,
    TaskEnd = Finish,
}
