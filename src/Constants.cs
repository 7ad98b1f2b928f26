/*
 * Gathers the game's fixed values: its id and key, the full URL of every server call, a few
 * strings, and the timestamp and MD5 helpers. api_server comes from the GAME_API_SERVER setting
 * with its trailing slashes trimmed and exactly one added; an unset or empty setting falls back to
 * a local address. Each call URL is api_server followed by its path.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The game's fixed values: the server's calls (each is api_server plus its path), the app's id
/// and key, and a few strings.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The game server, from the GAME_API_SERVER setting.
    /// </summary>
    public static readonly string api_server = Environment.GetEnvironmentVariable("GAME_API_SERVER") is string s && s.Length > 0
        ? s.TrimEnd('/') + "/" : "http://127.0.0.1:5080/";

    public static readonly string appid = "treasurehunt";
    public static readonly string appkey = "treasurehunt-app-key";

    /// <summary>
    /// Static initializers run in textual order, so api_server is set before these concatenations.
    /// A GAME_API_SERVER of "x//" becomes "x/", which makes this "x/api/token". If api_server were
    /// declared below this line, every URL would hold only its path, because a null part
    /// concatenates as nothing.
    /// </summary>
    public static readonly string api_token = api_server + "api/token";
    public static readonly string api_checkversion = api_server + "api/checkversion";
    public static readonly string api_login = api_server + "api/login";
    public static readonly string api_getmemberdetails = api_server + "api/getmemberdetails";
    public static readonly string api_updatename = api_server + "api/updatename";
    public static readonly string api_choiceheadframe = api_server + "api/choiceheadframe";
    public static readonly string api_getheadframes = api_server + "api/getheadframes";
    public static readonly string api_uploadheadicon = api_server + "api/uploadheadicon";
    public static readonly string api_debug_addgold = api_server + "api/debug/addgold";
    public static readonly string api_getbagitems = api_server + "api/getbagitems";
    public static readonly string api_usebagitem = api_server + "api/usebagitem";
    public static readonly string api_usebagminiprogitem = api_server + "api/usebagminiprogitem";
    public static readonly string api_sellbagitem = api_server + "api/sellbagitem";
    public static readonly string api_getbagformula = api_server + "api/getbagformula";
    public static readonly string api_usebagformula = api_server + "api/usebagformula";
    public static readonly string api_getbagitemtypegroups = api_server + "api/getbagitemtypegroups";
    public static readonly string api_getexchangeactivitydata = api_server + "api/getexchangeactivitydata";
    public static readonly string api_doexchangeactivity = api_server + "api/doexchangeactivity";
    public static readonly string api_getrecommenduserid = api_server + "api/getrecommenduserid";
    public static readonly string api_bindrecommenduserid = api_server + "api/bindrecommenduserid";
    public static readonly string api_getinviteprize = api_server + "api/getinviteprize";
    public static readonly string api_getminprograms = api_server + "api/getminprograms";
    public static readonly string api_gettenants = api_server + "api/gettenants";
    public static readonly string api_getchestlist = api_server + "api/getchestlist";
    public static readonly string api_openbox_v2 = api_server + "api/openbox_v2";
    public static readonly string api_dailyboxprize = api_server + "api/dailyboxprize";
    public static readonly string api_geteventinterval = api_server + "api/geteventinterval";
    public static readonly string api_geteventlist = api_server + "api/geteventlist";
    public static readonly string api_checktriggerevent_v2 = api_server + "api/checktriggerevent_v2";
    public static readonly string api_finishevent_v2 = api_server + "api/finishevent_v2";
    public static readonly string api_artaskevent_v2 = api_server + "api/artaskevent_v2";
    public static readonly string api_artaskeventcompleted_v2 = api_server + "api/artaskeventcompleted_v2";
    public static readonly string api_gettasklist = api_server + "api/gettasklist";
    public static readonly string api_jointask = api_server + "api/jointask";
    public static readonly string api_getannouncement = api_server + "api/getannouncement";
    public static readonly string api_updatemsg = api_server + "api/updatemsg";
    public static readonly string api_getfeedback = api_server + "api/getfeedback";
    public static readonly string api_addfeedback = api_server + "api/addfeedback";
    public static readonly string api_getadvertisement = api_server + "api/getadvertisement";
    public static readonly string api_giftpackageexchange = api_server + "api/giftpackageexchange";

    public const string comma_space = ", ";
    /// <summary>
    /// This is the no-break space character U+00A0, not an ordinary space.
    /// </summary>
    public const string non_breaking_space = "\u00A0";
    public const string space_x_space = " x ";
    public const string login_test_code_save_key = "Constants.login_test_code";

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static long GetTimeStamp()
    {
        // Whole seconds; the fraction of the current second is dropped.
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// What the token call sends instead of the app key itself: MD5 of the key and the timestamp.
    /// </summary>
    public static string GetAppKeyMD5(string timestamp)
    {
        // The key and the timestamp text are joined with no separator, so the hash depends on the
        // exact characters of timestamp: a leading zero or trailing spaces give a different hash.
        return MD5(appkey + timestamp);
    }

    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 text.
    /// </summary>
    public static string MD5(string text)
    {
        // The hash object is disposed when the block ends, and a new one is created on each call.
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            var sb = new StringBuilder();
            // The text is hashed as its UTF-8 bytes, so non-ASCII characters contribute their
            // multi-byte UTF-8 forms.
            foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
            {
                // "x2" writes each byte as two lower-case hex digits, padded with a zero where
                // needed (byte 10 becomes "0a"). The 16-byte digest therefore always yields 32
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
