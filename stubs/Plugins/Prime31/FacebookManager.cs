// Stand-in for the social plugin (Facebook, FacebookAndroid, FacebookManager, HTTPVerb): a plain
// stand-in session, not a sign-in service. A login succeeds and opens a session for a fixed stand-in
// account with nothing stored (user id 1000, "Player", no friends); the session stays open until the
// engine starts over another save folder. Graph requests ("me") answer that account; posts are logged
// and kept in Facebook.Posts for a test to read. Without a session, graph requests and posts call
// back with an error. Facebook and HTTPVerb are in the plugin's namespace Prime31.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 67
/// The script the plugin's native side sends its results to; its events carry the login answers.
public class FacebookManager : MonoBehaviour
{
    public static event Action sessionOpenedEvent;
    public static event Action<string> loginFailedEvent;

    internal static void RaiseSessionOpened()
    {
        if (sessionOpenedEvent != null)
        {
            sessionOpenedEvent();
        }
    }
}

public static class FacebookAndroid
{
    internal const string NotSignedIn = "Not signed in";
    static string s_session;

    public static bool isSessionValid()
    {
        return s_session == Application.persistentDataPath;
    }

    public static void login()
    {
        loginWithReadPermissions(new string[0]);
    }

    public static void loginWithReadPermissions(string[] permissions)
    {
        Debug.Log("[facebook] login " + string.Join(",", permissions));
        PluginAnswers.Later(() =>
        {
            s_session = Application.persistentDataPath;
            FacebookManager.RaiseSessionOpened();
        });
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

        /// The posts made in a session, as logged.
        public static readonly List<string> Posts = new List<string>();

        public static Facebook instance
        {
            get { return s_instance; }
        }

        public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
        {
            Debug.Log("[facebook] graphRequest " + httpMethod + " " + graphPath);
            Answer(completionHandler, graphPath == "me" ? new Hashtable { { "id", "1000" }, { "name", "Player" } } : new Hashtable { { "data", new ArrayList() } });
        }

        public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completionHandler)
        {
            string post = "post \"" + message + "\" link " + link + " (" + linkName + ", " + caption + ") image " + linkToImage;
            Debug.Log("[facebook] " + post);
            if (FacebookAndroid.isSessionValid())
            {
                Posts.Add(post);
            }
            Answer(completionHandler, new Hashtable { { "id", "1000_" + Posts.Count } });
        }

        static void Answer(Action<string, object> completionHandler, Hashtable result)
        {
            bool signedIn = FacebookAndroid.isSessionValid();
            if (completionHandler != null)
            {
                PluginAnswers.Later(() => completionHandler(signedIn ? null : FacebookAndroid.NotSignedIn, signedIn ? result : null));
            }
        }
    }
}
