/*
 * Builds the crucible map from a CrucibleState and drives camera zoom onto nodes, reward
 * presentations and match start. The state is kept in a static field, so a later Start reuses it
 * instead of requesting it again. Loading spawns one node per state entry keyed by list index,
 * links nodes by the layout's connections and marks reachability. Each frame, network messages
 * become queued presentation actions that run one at a time, and only while no presentation or
 * zoom is active. Each action ends through OnPresentationComplete. Zoom sets a CrucibleNodeZoom
 * modal state, and ending that state animates the camera back.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class CrucibleController : SceneSingleton<CrucibleController>
    {
        private static readonly int animatorParamEngageInactive = UnityEngine.Animator.StringToHash("Inactive");

        public Transform    MainCameraTarget;
        public Transform    NodeZoomTarget;
        public Transform    ConnectorsParent;
        public Transform    NodeParent;
        public float        NodeZoomTime;
        public float        NodeUnzoomTime;
        public Button       EngageButton;
        public Button       BackButton;
        public Transform    RewardTarget;
        public float        NodeRewardToDisplayTime;
        public Transform    ZoomOcclusionVolumeScalar;
        public BoxCollider  ZoomOcclusionVolume;

        /// <summary>
        /// Static, so it survives a reload of this scene; Start then skips the server request.
        /// </summary>
        private static CrucibleState           crucibleState;
                CrucibleNode                   zoomedNode;
        /// <summary>
        /// Together with zooming, gates the presentation queue in Update.
        /// </summary>
        private bool                           isPresenting;
        private bool                           zooming;
        /// <summary>
        /// Keys are indices into state.Nodes, which is how layout connections and server messages
        /// refer to nodes.
        /// </summary>
        private Dictionary<int, CrucibleNode>  idToCrucibleNode = new Dictionary<int, CrucibleNode>();
        private readonly Queue<System.Action>  presentationQueue = new Queue<System.Action>();

        public CrucibleState CrucibleState
        {
            get
            {
                return crucibleState;
            }
        }

        private void Start()
        {
            ClientController.ApplicationInitialize();

            if (crucibleState == null)
            {
                GlobalSingleton<ClientController>.Instance.GetCrucibleState(OnLoadedCrucibleState);
            }
            else
            {
                // Null is passed for decks, which this handler never reads.
                OnLoadedCrucibleState(crucibleState, null);
            }
        }

        private void OnLoadedCrucibleState(CrucibleState state, List<STuple<DBID, string>> decks)
        {
            crucibleState = state;

            for (var i = 0; i < state.Nodes.Count; ++i)
            {
                var crucibleNode = Instantiate(GameDatabase.Instance.prefabs.CrucibleNode, NodeParent, false);
                // The node's id is its index i in state.Nodes.
                crucibleNode.Initialize(this, i, state.Nodes[i]);

                idToCrucibleNode.Add(i, crucibleNode);
            }

            var data = MTSingleton<CrucibleLayoutDatabase>.Instance.Get(state.LayoutGuid);

            if (XDebug.Verify(data != null))
            {
                foreach (var nodePair in data.Connections)
                {
                    // A missing id logs a warning and skips just that connection; the remaining
                    // connections are still built.
                    var node1 = GetNodeOrVerify(nodePair.Id1);
                    var node2 = GetNodeOrVerify(nodePair.Id2);

                    if (node1 != null && node2 != null)
                    {
                        var connector = Instantiate(GameDatabase.Instance.prefabs.CrucibleNodeConnector, ConnectorsParent);
                        connector.Initialize(node1, node2);

                        // Each link is recorded on both nodes with one shared connector, so
                        // reachability can spread in either direction.
                        node1.Connections.Add(new CrucibleNodeConnection(node2, connector));
                        node2.Connections.Add(new CrucibleNodeConnection(node1, connector));
                    }
                }
            }

            // At initial load, if a node is complete mark any attached connectors/nodes as reachable.
            foreach (var node in idToCrucibleNode.Values)
            {
                // Example: if complete node A links to B and C, then A, both connectors, B and C
                // become reachable; nodes two links away stay as they were.
                if (node.IsComplete)
                {
                    node.IsReachable = true;
                    foreach (var found in node.Connections)
                    {
                        found.Connector.IsReachable = true;
                        found.Other.IsReachable     = true;
                    }
                }
            }

            // A valid current game id means a match is under way on CurrentNodeId, so the camera
            // snaps there with a zero-length animation.
            if (state.CurrentSGameId.IsValid)
            {
                CrucibleNode node;
                if (XDebug.Verify(idToCrucibleNode.TryGetValue(state.CurrentNodeId, out node)))
                {
                    Zoom(node, 0.0f);
                }
            }
        }

        private CrucibleNode GetNodeOrVerify(int id)
        {
            CrucibleNode node = null;

            // Returns null when the id is missing, which callers check before use.
            if (!XDebug.Verify(idToCrucibleNode.TryGetValue(id, out node)))
            {
                XDebug.LogWarning("Failed to get crucible node with id: {0}", id);
            }

            return node;
        }

        private void Update()
        {
            if (crucibleState != null)
            {
                HandleNetMessages();
            }

            // At most one queued action starts per frame, and only after the previous one has
            // called OnPresentationComplete and any zoom has finished.
            if (presentationQueue.Count > 0 && !isPresenting && !zooming)
            {
                // Set before invoking so no other queued action starts until this one's completion
                // callback clears it.
                isPresenting = true;
                presentationQueue.Dequeue()();
            }
        }

        private void HandleNetMessages()
        {
            // Messages are polled every frame; kinds not listed below are ignored.
            var messages = GlobalSingleton<ClientController>.Instance.GetCrucibleMessages();

            foreach (var message in messages)
            {
                switch (message.EMessage)
                {
                case EMessage.CrucibleEventRewardGold:
                {
                    HandleTypedMessage<CrucibleEventRewardGold_FeCl>(message, HandleCrucibleEventRewardGold);
                }
                break;
                case EMessage.CrucibleEventRewardChest:
                {
                    HandleTypedMessage<CrucibleEventRewardChest_FeCl>(message, HandleCrucibleEventRewardChest);
                }
                break;
                case EMessage.CrucibleNodeComplete:
                {
                    HandleTypedMessage<CrucibleNodeComplete_FeCl>(message, HandleCrucibleNodeComplete);
                }
                break;
                default:
                {
                    // Do nothing.
                }
                break;
                }
            }
        }

        /// <summary>
        /// Casts with as; a message of the wrong concrete type logs a warning and its handler is
        /// skipped.
        /// </summary>
        private static void HandleTypedMessage<T>(NetMessage message, System.Action<T> handler) where T :NetMessage
        {
            if (XDebug.Verify(message != null))
            {
                var typedMessage = message as T;
                if (XDebug.Verify(typedMessage != null))
                {
                    handler(typedMessage);
                }
                else
                {
                    XDebug.LogWarning("Failed to cast message of type: {0} to {1}", message.GetType(), typeof(T));
                }
            }
        }

        private void HandleCrucibleEventRewardGold(CrucibleEventRewardGold_FeCl message)
        {
            // The reward object is created as soon as the message arrives, but Initialize waits
            // for its turn in the queue.
            var reward  = Instantiate(GameDatabase.Instance.prefabs.CrucibleRewardGoldPieces);
            var content = Localization.Get("Crucible_RewardGold");
            // Example: label "Gold" and amount 25 give "Gold×25"; an empty label stays empty, with
            // no amount appended.
            if (!string.IsNullOrEmpty(content))
            {
                content += $"×{message.Amount}";
            }

            presentationQueue.Enqueue(() =>
            {
                reward.Initialize(message.Amount, content, OnPresentationComplete);
            });
        }

        private void HandleCrucibleEventRewardChest(CrucibleEventRewardChest_FeCl message)
        {
            // Chest events for a different crucible id are dropped.
            if (XDebug.Verify(message.CrucibleId == CrucibleState.Id))
            {
                CrucibleNode node;
                if (XDebug.Verify(idToCrucibleNode.TryGetValue(message.NodeId, out node)))
                {
                    presentationQueue.Enqueue(() =>
                    {
                        node.OpenChest(message.Items, OnPresentationComplete);
                    });
                }
            }
        }

        private void HandleCrucibleNodeComplete(CrucibleNodeComplete_FeCl message)
        {
            CrucibleNode node;
            if (XDebug.Verify(idToCrucibleNode.TryGetValue(message.NodeId, out node)))
            {
                presentationQueue.Enqueue(() =>
                {
                    // An exit node starts loading the main menu scene, yet is still marked
                    // complete with the presentation callback.
                    if (node.IsExit)
                    {
                        ClientController.Instance.LoadScene("MainMenu2");
                    }

                    node.SetIsComplete(OnPresentationComplete);
                });
            }
        }

        private void OnPresentationComplete()
        {
            isPresenting = false;
        }

        public void Zoom(CrucibleNode node)
        {
            Zoom(node, NodeZoomTime);
        }

        /// <summary>
        /// Called with animLength 0 on load to jump straight to the current node.
        /// </summary>
        private void Zoom(CrucibleNode node, float animLength)
        {
            zoomedNode = node;
            zooming    = true;
            ModalStates.Instance.Set(ModalState.CrucibleNodeZoom, node, OnNodeZoomModalStateEnd);

            var camera = Camera.main.gameObject;
            // Offset from camera to node; its y is dropped below so the facing rotation only turns
            // about the vertical axis.
            var deltaY = node.transform.position - camera.transform.position;

            var targetRotation    = Quaternion.LookRotation(new Vector3(deltaY.x, 0.0f, deltaY.z));
            // NodeZoomTarget's local offset is turned by that yaw and added to the node, so the
            // camera ends up in the same spot relative to the node whichever side it came from.
            var targetPosition    = node.transform.position + targetRotation * NodeZoomTarget.transform.localPosition;
            var targetCameraRot   = targetRotation * NodeZoomTarget.rotation;
            // Unparented so the path animates in world space; OnNodeZoomEnd puts it back under
            // MainCameraTarget.
            camera.transform.SetParent(null);

            AnimPath.Animate(camera,
            new[]
            {
                new AnimPath.Node(targetPosition, targetCameraRot, animLength),
            },
            OnZoomed);

            // The description text takes the prefab's default offset, turned by the same yaw as
            // the camera.
            node.NodeDescriptionText.transform.localPosition =
                targetRotation * GameDatabase.Instance.prefabs.CrucibleNode.NodeDescriptionText.transform.localPosition;

            // Stretches the occlusion volume along the line from camera to node, at ground level.
            // Example: camera (0,10,-20) and node at the origin give midpoint (0,0,-10) and a z
            // scale of about 22.4.
            ZoomOcclusionVolumeScalar.rotation = targetRotation;
            var midPoint   = (camera.transform.position + node.transform.position) * 0.5f;
            midPoint.y     = 0.0f;
            ZoomOcclusionVolumeScalar.position = midPoint;
            ZoomOcclusionVolumeScalar.localScale = new Vector3(1.0f, 1.0f, deltaY.magnitude);

            foreach (var otherNode in idToCrucibleNode.Values)
            {
                if (otherNode != node)
                {
                    // Other nodes inside that volume get Occlude(false); OnNodeZoomEnd later calls
                    // Occlude(true) on every node.
                    if (ZoomOcclusionVolume.bounds.Contains(otherNode.transform.position))
                    {
                        otherNode.Occlude(false);
                    }
                }
            }
        }

        private void OnZoomed()
        {
            zooming = false;
            EngageButton.gameObject.SetActive(true);
            BackButton.gameObject.SetActive(true);
            EngageButton.gameObject.GetComponent<Animator>().SetBool(animatorParamEngageInactive, false);

            // Engage is only clickable for a node that is reachable and not yet complete.
            EngageButton.interactable = zoomedNode.IsReachable && !zoomedNode.IsComplete;
        }

        public void Unzoom()
        {
            // Only clears the modal state; the camera return runs in OnNodeZoomModalStateEnd, the
            // end action registered in Zoom.
            ModalStates.Instance.Clear(ModalState.CrucibleNodeZoom);
        }

        private void OnNodeZoomModalStateEnd()
        {
            EngageButton.gameObject.GetComponent<Animator>().SetBool(animatorParamEngageInactive, true);

            AnimPath.Animate(Camera.main.gameObject,
            new[]
            {
                new AnimPath.Node(MainCameraTarget.position, MainCameraTarget.rotation, NodeUnzoomTime),
            },
            OnNodeZoomEnd);

            // Cleared as the return starts, so the Back button guard and Engage's verify both see
            // no zoomed node.
            zoomedNode = null;
        }

        private void OnNodeZoomEnd()
        {
            Camera.main.transform.SetParent(MainCameraTarget);
            EngageButton.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(false);

            foreach (var node in idToCrucibleNode.Values)
            {
                node.Occlude(true);
            }
        }

        public void OnEngageButtonClicked()
        {
            if (XDebug.Verify(zoomedNode != null))
            {
                // On success, OnCrucibleMatchStarted stores the returned setup and loads the
                // combat scene.
                ClientController.Instance.StartCrucibleMatch(crucibleState.Id, zoomedNode.Id, OnCrucibleMatchStarted);
            }
        }

        public void OnBackeButtonClicked()
        {
            if (zoomedNode != null)
            {
                Unzoom();
            }
        }

        private void OnCrucibleMatchStarted(GameSetup gameSetup, string error)
        {
            if (XDebug.Verify(string.IsNullOrEmpty(error)))
            {
                //Start the match.
                CombatSceneParameters.Instance.GameSetup = gameSetup;
                SceneManager.LoadScene("combat");
            }
            else
            {
                // On error the scene stays as it is and only a warning is logged.
                XDebug.LogWarning("Failed to start match: {0}", error);
            }
        }
    }
}
