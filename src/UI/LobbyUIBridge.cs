using System;
using Martian.Core;
using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// The lobby's side of the page UI: publishes the lobby state to the page and handles the
    /// page's lobby commands.
    /// </summary>
    public class LobbyUIBridge : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so callers reach the most recently awakened instance.
        /// </summary>
        public static LobbyUIBridge s;

        [Serializable]
        class LobbyState
        {
            public string crazyUserId;
            public string crazyUserToken;
        }

        // The state last sent to the page; null re-publishes the whole state on the next frame.
        string _published;

        void Awake() { s = this; }

        void Update()
        {
            if (WebGLPageTransport.s == null) return;
            string state = JsonUtility.ToJson(new LobbyState {
                crazyUserId = CrazyIdentityForLogin.GetCrazyUserIdForLoginForm(),
                crazyUserToken = CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm(),
            });
            if (state == _published) return;
            _published = state;
            WebGLPageTransport.s.Send("lobbyState", state);
        }

        public void InvalidatePublishedState() { _published = null; }

        /// <summary>Takes the page's JSON-RPC envelope.</summary>
        public void HandleCommand(string json)
        {
            string method = JsonUtility.FromJson<PageCommand>(json).method;
            switch (method)
            {
                case "joinRoom": UiSfxDirector.s?.OnJoinRoom(); break;
                case "createRoom": UiSfxDirector.s?.OnCreateRoom(); break;
                case "tabChange": UiSfxDirector.s?.OnTabChange(); break;
                case "login": UiSfxDirector.s?.OnLogin(); break;
                default: Debug.LogWarning($"[LobbyUIBridge] unknown page command '{method}'"); break;
            }
        }
    }

    /// <summary>The part of a page's JSON-RPC envelope that the bridges read.</summary>
    [Serializable]
    class PageCommand
    {
        public string method;
    }
}
