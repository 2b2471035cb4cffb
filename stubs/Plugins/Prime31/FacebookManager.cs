// Stand-in for the social plugin (Facebook, FacebookAndroid, FacebookManager, HTTPVerb): no account
// is signed in, so the session is never valid, a login fails, and graph requests and posts call
// back with an error. Each call is logged. Facebook and HTTPVerb are in the plugin's namespace Prime31.
using System;
using UnityEngine;

#pragma warning disable 67
/// The script the plugin's native side sends its results to; its events carry the login answers.
public class FacebookManager : MonoBehaviour
{
    public static event Action sessionOpenedEvent;
    public static event Action<string> loginFailedEvent;

    internal static void RaiseLoginFailed(string error)
    {
        if (loginFailedEvent != null)
        {
            loginFailedEvent(error);
        }
    }
}

public static class FacebookAndroid
{
    internal const string NotSignedIn = "Not signed in: the social stand-in has no account";

    public static bool isSessionValid()
    {
        return false;
    }

    public static void login()
    {
        loginWithReadPermissions(new string[0]);
    }

    public static void loginWithReadPermissions(string[] permissions)
    {
        Debug.Log("[facebook] login " + string.Join(",", permissions));
        PluginAnswers.Later(() => FacebookManager.RaiseLoginFailed(NotSignedIn));
    }
}

namespace Prime31
{
    public enum HTTPVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public class Facebook
    {
        static readonly Facebook s_instance = new Facebook();

        public static Facebook instance
        {
            get { return s_instance; }
        }

        public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
        {
            Debug.Log("[facebook] graphRequest " + httpMethod + " " + graphPath);
            Fail(completionHandler);
        }

        public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completionHandler)
        {
            Debug.Log("[facebook] post \"" + message + "\" link " + link + " (" + linkName + ", " + caption + ") image " + linkToImage);
            Fail(completionHandler);
        }

        static void Fail(Action<string, object> completionHandler)
        {
            if (completionHandler != null)
            {
                PluginAnswers.Later(() => completionHandler(FacebookAndroid.NotSignedIn, null));
            }
        }
    }
}
