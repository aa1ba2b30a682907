/*
 * Sends a usage stamp over HTTP. sendStat checks connectivity through isOnline, then runs stat as
 * a coroutine on Static.instance. stat sends only once per session, unless a payload is given, in
 * which case it sends again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// класс для отправки штампов
/// </summary>
public static class Onliner
{

    public static bool wasNotifiedNetwork = false;
    public static bool isConnectedToInternet = false;

    public static bool statSent;

    /// <summary>
    /// Re-reads reachability on each access, and clears wasNotifiedNetwork whenever the result
    /// differs from the previous reading.
    /// </summary>
    public static bool isOnline {
        get {
            bool wasConnected = isConnectedToInternet;
            isConnectedToInternet = false;
            if (Application.internetReachability != NetworkReachability.NotReachable)
                isConnectedToInternet = true;
            if (wasConnected != isConnectedToInternet)
                wasNotifiedNetwork = false;
            return isConnectedToInternet;
        }
    }
    /// <summary>
    /// метод для отправки параметров на сервер
    /// </summary>
    public static void sendStat(string pay = "")
    {
        if (isOnline && Static.instance != null) {
            Static.instance.StartCoroutine(stat(pay));
        }
    }

    static IEnumerator stat(string pay = "") {
        // Relies on the value that isOnline stored when sendStat checked it.
        if (isConnectedToInternet) {
            if (!string.IsNullOrEmpty(pay) || !statSent) {
                Vector2 level = Player.lastCompleteMap;
                // Map x times ten plus y, so map (2, 3) gives 23.
                string l = ((int)(level.x * 10 + level.y)).ToString();
                string o = Application.platform.ToString();
                System.DateTime firstVisit = PPlayer.GetFirstVisitDate();
                // Day and month are zero-padded and joined with dots, day first and year last.
                string d = (firstVisit.Day < 10 ? "0" : string.Empty) + firstVisit.Day.ToString()
                           + (firstVisit.Month < 10 ? ".0" : ".") + firstVisit.Month.ToString()
                           + "." + firstVisit.Year.ToString();
                string i = SystemInfo.deviceUniqueIdentifier.ToString();

                string addr = "http://stats.example/statistic/?f=&l=" + l + "&i=" + i + "&p=" + pay + "&d=" + d + "&g=clashv2&o=" + o;
                Debug.Log(addr);
                WWW www = new WWW(addr);
                // Set as soon as the request starts, not when it finishes.
                Onliner.statSent = true;
                yield return www;
            }
        }
        yield return new WaitForEndOfFrame();
    }
}
