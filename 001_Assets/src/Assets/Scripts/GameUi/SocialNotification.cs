/*
 * Shows queued social events (follows, logins, challenges, match status, broadcasts) one at a time
 * in a single on-screen panel. AddNotification turns each event type into text, an optional icon,
 * a glow flag and a minimum and maximum display time, and appends it as a Node to a queue. Update
 * registers the panel with ClientSocialManager once that manager exists, then times the node at
 * the head of the queue each frame, drops it when its time is up and shows the next one. Callers
 * keep the event's ticket so they can later change a queued node's text or click action or remove
 * it, and Suspend fades the panel out until display resumes.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Relies on the XPanel base for Fade, Show, Hide, Alpha and Interactable, which the timing
    /// code below uses to show and hide the panel.
    /// </summary>
    public class SocialNotification : XPanel
    {
        public UnityEngine.UI.Text Text;
        public UnityEngine.UI.Image Icon;
        public GameObject Glow;
        /// <summary>
        /// Fade duration passed to Hide while the panel is suspended, so it fades out instead of
        /// vanishing.
        /// </summary>
        public float SuspendFadeTime;
        public XButton Button;

        private Canvas Canvas { get; set; }

        /// <summary>
        /// Starts fully faded and not clickable, so the panel stays out of view until Update has a
        /// node to show.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Canvas = GetComponentInParent<Canvas>();

            Fade( 0, 0 ); // set panel to not visible by default
            Interactable = false; // Set notification to not be clickable by default
        }

        /// <summary>
        /// Unregisters only when the manager exists, so Instance is not touched during teardown
        /// without one.
        /// </summary>
        protected override void OnDestroy()
        {
            if ( ClientSocialManager.IsInstantiated )
            {
                ClientSocialManager.Instance.UnregisterPopup( this );
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Eager path that registers right away; Update does the same registration on its own if
        /// this was never called, and the registered flag keeps it from happening twice.
        /// </summary>
        public void Initialize()
        {
            gameObject.SetActive( true );
            ClientSocialManager.Instance.RegisterPopup( this );
            registered = true;
            Hide( true ); // Set to have Social Notification enabled and not visible by default
        }

        /// <summary>
        /// Time.time when the head node went on screen; zero means no node is being timed, which
        /// makes the next Update show nodes[0].
        /// </summary>
        private float curTime;
        /// <summary>
        /// Time.time when Suspend(true) was called; only its sign is tested, with zero meaning not
        /// suspended.
        /// </summary>
        private float suspendTime;
        /// <summary>
        /// Set once the panel has been registered with ClientSocialManager, by Initialize or lazily
        /// by Update.
        /// </summary>
        private bool registered;

        /// <summary>
        /// Runs the queue once per frame: it waits for the manager, hides when empty, keeps the
        /// current node while its time lasts, and otherwise puts the next node on screen.
        /// </summary>
        protected void Update()
        {
            // Wait for social manager to be ready
            if ( !ClientSocialManager.IsInstantiated )
            {
                return;
            }

            // Register notification widget
            if ( !registered )
            {
                // Late registration for panels that never had Initialize called; registering makes
                // the panel visible, so it is hidden again when nothing is queued.
                ClientSocialManager.Instance.RegisterPopup( this );
                registered = true;

                // If empty then hide (registration shows it by default)
                if ( nodes.Count == 0 )
                {
                    Hide( true );
                }
            }

            // Error if no text component defined
            if ( !XDebug.Verify( Text != null ) )
            {
                return;
            }

            // If no nodes available then panel should be invisible
            if ( nodes.Count == 0 )
            {
                Hide();
                return;
            }

            // A node is already on screen; what follows decides whether it stays, pauses or times
            // out.
            if ( curTime > 0 )
            {
                // Paused?
                if ( suspendTime > 0 )
                {
                    // Fade away (if not already faded)
                    if ( !GetComponent<XPanelFade>().enabled )
                    {
                        // XPanelFade stays enabled while a fade is running, so the fade starts
                        // only once instead of restarting every frame of the pause.
                        Hide( SuspendFadeTime );
                    }
                    return;
                }

                // Active
                var xPanelFade = GetComponent<XPanelFade>();
                // Needs an XPanelFade component on the same object. Fully faded with no fade
                // running means the panel was hidden by a suspend that has since ended, so it is
                // shown again.
                if ( XMath.Approximately( Alpha, 0 ) && !xPanelFade.enabled ) // Only enable the rendering if fade is off completely
                {
                    // Was faded away, make visible
                    Show();
                }

                // Compute elapse time
                float elapseTime = Time.time - curTime;

                // Timeout
                if ( ( elapseTime >= nodes[0].MaxTime ) || ( ( nodes.Count > 1 ) && ( elapseTime >= nodes[0].MinTime ) ) )
                {
                    // A node leaves after MaxTime, or after MinTime if another is waiting. For a
                    // Follow node (1.5, 2.5), on its own it stays 2.5 seconds, but with a second
                    // node queued it is replaced after 1.5 seconds.
                    nodes.RemoveAt( 0 );
                    // Zero marks nothing on screen, so a node added after the queue empties is
                    // picked up by the display step below.
                    curTime = 0;

                    // Nothing left to show
                    if ( nodes.Count == 0 )
                    {
                        return;
                    }
                }
                else
                {
                    // Current node is still being shown
                    return;
                }
            }

            // Display next node if not paused
            curTime = Time.time;
            // Reached when nothing was on screen or the head just timed out; the node is loaded
            // and timed even while suspended, and on resume Suspend restarts its timer.
            var curNode = nodes[0];
            updateNode( curNode );

            // While suspended the text is updated but the panel stays faded out; otherwise it is
            // reset to hidden and then shown, so it appears even if a fade left it invisible.
            if ( ( suspendTime <= 0 ) ) // Only show when not suspended, so the panel doesn't reappear while suspended
            {
                // Fade from invisible, in case it's still invisible
                Hide( true );
                Show();
            }
        }

        /// <summary>
        /// Copies a node's icon, text, glow and click action onto the panel's widgets. A missing
        /// Inspector reference is reported through XDebug.Verify and that widget is skipped, and a
        /// node without an icon hides the icon object.
        /// </summary>
        private void updateNode( Node node )
        {
            if ( XDebug.Verify( Icon != null ) )
            {
                if ( node.Icon == null )
                {
                    Icon.gameObject.SetActive( false );
                }
                else
                {
                    Icon.gameObject.SetActive( true );
                    Icon.sprite = node.Icon;
                }
            }

            // Update text element
            if ( XDebug.Verify( Text != null ) )
            {
                Text.text = node.Text;
            }

            if ( XDebug.Verify( Glow != null ) )
            {
                Glow.SetGameObjectActive( node.ShowGlow );
            }

            // Enable proper click action
            if ( XDebug.Verify( Button != null ) )
            {
                if ( node.OnClick != null )
                {
                    Interactable = true;
                    // The lambda reads node.OnClick when clicked, so replacing the action on this
                    // node later takes effect without calling this method again.
                    Button.SetClickAction( () => node.OnClick() );
                }
                else
                {
                    Interactable = false;
                }
            }
        }

        /// <summary>
        /// Pausing records the time; resuming clears it and, if a node is on screen, restarts that
        /// node's timer so it gets its full MinTime and MaxTime again.
        /// </summary>
        public void Suspend( bool suspend )
        {
            if ( suspend )
            {
                suspendTime = Time.time;
                return;
            }

            if ( curTime > 0 )
            {
                curTime = Time.time; // Restart timing of the current notification
            }
            suspendTime = 0;
        }

        /// <summary>
        /// Maps one incoming event to a queued node. Each case picks a localization key, an icon
        /// (only challenge invites have one), display times and a glow flag. Events from blocked
        /// accounts are dropped, as are Begin* events and ones whose text can't be built.
        /// </summary>
        public void AddNotification( SocialNotify_FeCl notification, DateTime time, string customText, Action onClick = null )
        {
            switch ( notification.Type )
            {
                case SocialNotify.Follow:
                {
                    addNotification( notification.Token, SocialNotify.Follow, null, "SocialNotify_Following", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.Unfollow:
                {
                    addNotification( notification.Token, SocialNotify.Unfollow, null, "SocialNotify_Unfollowing", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.FollowedBy:
                {
                    // A blocked account adds no node. The break still reaches
                    // SetNotificationClickAction, which only changes a node if one with this token
                    // is already queued.
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break;
                    addNotification( notification.Token, SocialNotify.FollowedBy, null, "SocialNotify_FollowedBy", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.Block:
                {
                    addNotification( notification.Token, SocialNotify.Block, null, "SocialNotify_Blocking", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.Unblock:
                {
                    addNotification( notification.Token, SocialNotify.Unblock, null, "SocialNotify_Unblocking", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.Favorite:
                {
                    addNotification( notification.Token, SocialNotify.Favorite, null, "SocialNotify_Favoriting", notification.Other, 0.3f, 2.0f, false );
                    break;
                }
                case SocialNotify.Unfavorite:
                {
                    addNotification( notification.Token, SocialNotify.Unfavorite, null, "SocialNotify_Unfavoriting", notification.Other, 0.3f, 2.0f, false );
                    break;
                }
                case SocialNotify.Login:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break;
                    addNotification( notification.Token, SocialNotify.Login, null, "SocialNotify_Login", notification.Other, 1.0f, 2.5f, false );
                    break;
                }
                case SocialNotify.Logout:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break;
                    addNotification( notification.Token, SocialNotify.Logout, null, "SocialNotify_Logout", notification.Other, 1.0f, 2.5f, false );
                    break;
                }
                case SocialNotify.EnterGame:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if match entered by blocked user
                    var friend = notification.Other as ClientSocialFriend;
                    // These checks return instead of breaking, so the click action step at the end
                    // is skipped as well.
                    if ( !XDebug.Verify( friend != null ) ) return;
                    var matchTypeFormatString = GetMatchTypeFormatString( "SocialNotify_EnterGame", friend.MatchType );
                    // Match type format string not found -> do not show notification
                    if ( !XDebug.Verify( matchTypeFormatString != null ) ) return;
                    addNotification( notification.Token, SocialNotify.EnterGame, null, matchTypeFormatString, friend, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.ExitGame:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if match exited by blocked user
                    var friend = notification.Other as ClientSocialFriend;
                    if ( !XDebug.Verify( friend != null ) ) return;
                    addNotification( notification.Token, SocialNotify.ExitGame, null, "SocialNotify_ExitGame", friend, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.SpectatorEnter:
                {
                    addNotification( notification.Token, SocialNotify.SpectatorEnter, null, "SocialNotify_SpectatorEnter", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.SpectatorLeave:
                {
                    addNotification( notification.Token, SocialNotify.SpectatorLeave, null, "SocialNotify_SpectatorLeave", notification.Other, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.Challenge1v1:
                {
                    // Outgoing challenges use the challenge icon and glow; the incoming ones below
                    // also stay longer (2.5 to 3.5 seconds).
                    addNotification( notification.Token, SocialNotify.Challenge1v1, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenge1v1", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.Challenge2v2:
                {
                    addNotification( notification.Token, SocialNotify.Challenge2v2, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenge2v2", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.Challenge2v2Ally:
                {
                    addNotification( notification.Token, SocialNotify.Challenge2v2Ally, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenge2v2Ally", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.Challenged1v1By:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if blocked user
                    addNotification( notification.Token, SocialNotify.Challenged1v1By, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenged1v1By", notification.Other, 2.5f, 3.5f, true );
                    break;
                }
                case SocialNotify.Challenged2v2By:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if blocked user
                    addNotification( notification.Token, SocialNotify.Challenged2v2By, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenged2v2By", notification.Other, 2.5f, 3.5f, true );
                    break;
                }
                case SocialNotify.Challenged2v2AllyBy:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if blocked user
                    addNotification( notification.Token, SocialNotify.Challenged2v2AllyBy, GameDatabase.UiData.SocialNotifyChallenge, "SocialNotify_Challenged2v2AllyBy", notification.Other, 2.5f, 3.5f, true );
                    break;
                }
                case SocialNotify.CancelChallenge:
                {
                    addNotification( notification.Token, SocialNotify.CancelChallenge, null, "SocialNotify_CancelChallenge", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.CancelChallengeBy:
                {
                    if ( ClientSocialManager.Instance.IsBlocking( notification.Other.AccountId ) ) break; // Block notification if blocked user
                    addNotification( notification.Token, SocialNotify.CancelChallengeBy, null, "SocialNotify_CancelChallengeBy", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.DeclineChallengeBy:
                {
                    addNotification( notification.Token, SocialNotify.DeclineChallengeBy, null, "SocialNotify_DeclineChallengeBy", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.AcceptChallengeBy:
                {
                    addNotification( notification.Token, SocialNotify.AcceptChallengeBy, null, "SocialNotify_AcceptChallengeBy", notification.Other, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.ChallengePending:
                {
                    // Shown with customText as given, with no localization lookup or name check.
                    addNotification( notification.Token, SocialNotify.ChallengePending, customText, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.MatchInQueue:
                {
                    addNotification( notification.Token, SocialNotify.MatchInQueue, customText, 1.5f, 2.5f, false );
                    break;
                }
                case SocialNotify.MatchOnDeck:
                {
                    addNotification( notification.Token, SocialNotify.MatchOnDeck, customText, 1.5f, 2.5f, true );
                    break;
                }
                case SocialNotify.NotificationBroadcast:
                {
                    if ( customText == null )
                    {
                        break;
                    }
                    // Time scales with the word count from whitespace splitting, at 0.3 seconds a
                    // word. For a 5-word message, min = 5 + 5/3.33 = 6.5 s and max = 7.8 s; from
                    // 17 words on, min is capped at 10 s, so max is 12 s, under its 15 s cap.
                    float minTime = XMath.Min( 5.0f + (float)customText.Split().Length / 3.3333333f, 10.0f );
                    float maxTime = XMath.Min( minTime * 1.2f, 15.0f );
                    addNotification( notification.Token, SocialNotify.NotificationBroadcast, customText, minTime, maxTime, true );
                    break;
                }
                case SocialNotify.BeginChallenge:
                case SocialNotify.BeginChallengeBy:
                {
                    // These event types are recognized on purpose and show nothing, so they don't
                    // reach the error in the default case.
                    break;
                }
                default:
                {
                    XDebug.LogError( "Unhandled SocialNotify: {0}", notification.Type );
                    break;
                }
            }

            // Runs for every case, including those that added no node; the lookup by token decides
            // whether anything changes, and a null onClick leaves that node not clickable.
            SetNotificationClickAction( notification.Token, onClick );
        }

        /// <summary>
        /// Replaces the click action of the first queued node with this ticket, and does nothing if
        /// none matches. A node already on screen keeps its current Interactable state until
        /// updateNode runs again.
        /// </summary>
        public void SetNotificationClickAction( ulong ticket, Action clickAction )
        {
            if ( !XDebug.Verify( nodes != null ) )
            {
                return;
            }

            // FindIndex returns -1 when no node matches, which the range check below turns into a
            // no-op.
            int idx = nodes.FindIndex(( entry ) => entry.Ticket == ticket);

            if ( idx < 0 || idx >= nodes.Count )
            {
                return;
            }

            nodes[idx].OnClick = clickAction;
        }

        /// <summary>
        /// Replaces the text and click action of the first node with this ticket, and returns false
        /// if none is queued. A null onClick clears any earlier action.
        /// </summary>
        public bool UpdateNotification( ulong ticket, string text, Action onClick = null )
        {
            if ( !XDebug.Verify( nodes != null ) )
            {
                return false;
            }

            int idx = nodes.FindIndex(( entry ) => entry.Ticket == ticket);

            if ( idx < 0 || idx >= nodes.Count )
            {
                return false;
            }

            var node = nodes[idx];
            node.Text = text;
            node.OnClick = onClick;

            // Only the head is on screen, so only it is redrawn now. Its timer restarts only when
            // nothing else is waiting, so an update never delays queued nodes.
            if ( idx == 0 )
            {
                // If we are updating the onscreen notification then update it on screen, and reset time if it is the only one.
                if ( nodes.Count == 1 )
                {
                    curTime = Time.time;
                }
                updateNode( node );
            }

            return true;
        }

        /// <summary>
        /// Removes the first node with this ticket; an unknown ticket is ignored.
        /// </summary>
        public void RemoveNotification( ulong ticket )
        {
            if ( !XDebug.Verify( nodes != null ) )
            {
                return;
            }

            int idx = nodes.FindIndex(( entry ) => entry.Ticket == ticket);

            if ( idx < 0 || idx >= nodes.Count )
            {
                return;
            }

            nodes.RemoveAt( idx );
            // Clearing curTime makes the next Update show the new head at once, or hide the panel
            // if the queue is now empty.
            if ( idx == 0 )
            {
                // If we are removing the onscreen notification reset the time so another one gets shown
                curTime = 0;
            }
        }

        /// <summary>
        /// Builds a node from a localization key formatted with the other account's name. An
        /// unknown key drops the event silently, while a missing relation or empty name is reported
        /// through XDebug.Verify and also dropped.
        /// </summary>
        private void addNotification( ulong ticket, SocialNotify type, Sprite icon, string formatStr, ClientSocialRelation csr, float minTime, float maxTime, bool showGlow )
        {
            if ( !Localization.HasKey( formatStr ) )
            {
                return;
            }

            if ( !XDebug.Verify( csr != null && !String.IsNullOrEmpty( csr.Name ) ) )
            {
                return;
            }

            var node = new Node();
            node.Ticket = ticket;
            node.Icon = icon;
            node.MinTime = minTime;
            node.MaxTime = maxTime;
            node.Text = Localization.GetFormatted( formatStr, new object[] { csr.Name } );
            node.ShowGlow = showGlow;
            nodes.Add( node );
            // Unity doesn't call Update on an inactive GameObject, so the object is switched on to
            // let the queue be processed.
            gameObject.SetActive( true );
        }

        private void addNotification( SocialNotify type, string formatStr, ClientSocialFriend csr, float minTime, float maxTime, bool showGlow )
        {
            if ( !XDebug.Verify( csr != null && !String.IsNullOrEmpty( csr.Name ) ) )
            {
                return;
            }

            var node = new Node();
            node.MinTime = minTime;
            node.MaxTime = maxTime;
            node.Text = Localization.GetFormatted( formatStr, new object[] { csr.Name } );
            node.ShowGlow = showGlow;
            nodes.Add( node );
            gameObject.SetActive( true );
        }

        /// <summary>
        /// Builds a node whose text is used as given, for event types that pass customText.
        /// </summary>
        private void addNotification( ulong ticket, SocialNotify type, string text, float minTime, float maxTime, bool showGlow )
        {
            var node = new Node();
            node.Ticket = ticket;
            node.MinTime = minTime;
            node.MaxTime = maxTime;
            node.Text = text;
            node.ShowGlow = showGlow;
            nodes.Add( node );
            gameObject.SetActive( true );
        }

        /// <summary>
        /// Builds a localization key from a prefix and a match type; for example
        /// "SocialNotify_EnterGame" with TwoHG gives "SocialNotify_EnterGame2HG". None and unlisted
        /// types give null, which the EnterGame case treats as a reason not to show anything.
        /// </summary>
        public static string GetMatchTypeFormatString( string prefix, MatchType matchType )
        {
            switch ( matchType )
            {
                case MatchType.Demo:
                    return prefix + "Demo";
                case MatchType.Story:
                    return prefix + "Story";
                case MatchType.Practice:
                    return prefix + "Practice";
                case MatchType.Brawl:
                    return prefix + "Brawl";
                case MatchType.Gauntlet:
                    return prefix + "Gauntlet";
                case MatchType.Versus:
                    return prefix + "Versus";
                case MatchType.Ranked:
                    return prefix + "Ranked";
                case MatchType.Arena:
                    return prefix + "Arena";
                case MatchType.TwoHG:
                    return prefix + "2HG";
                case MatchType.Puzzle:
                    return prefix + "Puzzle";
                case MatchType.Trials:
                    return prefix + "Trials";
                case MatchType.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// FIFO queue of pending notifications. Index 0 is the node on screen while curTime is
        /// above zero, and new nodes go to the end.
        /// </summary>
        private List<Node> nodes = new List<Node>();

        /// <summary>
        /// One queued notification: the event's ticket used for lookups, what to display, how long
        /// to keep it (MinTime when others are waiting, MaxTime otherwise) and an optional click
        /// action.
        /// </summary>
        private class Node
        {
            public ulong Ticket;
            public Sprite Icon;
            public string Text;
            public float MinTime, MaxTime;
            public bool ShowGlow;
            public Action OnClick;
        }
    }
}
