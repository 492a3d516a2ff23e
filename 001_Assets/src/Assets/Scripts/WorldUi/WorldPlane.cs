/*
 * A scene-wide singleton runs a world map view. It shows a clock, swaps in an area's terrain once
 * a resource load finishes, places node markers on that terrain and pans the camera on pointer
 * drag. Update polls areaLoadRequest every frame. When the request is done, InitArea(GameObject)
 * replaces the terrain, fetches area data by the GUID kept in asyncArea, sets the area label and
 * rebuilds the nodes. asyncArea must therefore be set before the request completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BrisaTec.Util;
using BrisaTec.Ccg;

namespace BrisaTec.Ccg
{
    public class WorldPlane : SceneSingleton<WorldPlane>, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// True from OnBeginDrag until OnEndDrag; other code can read it but not set it.
        /// </summary>
        public bool IsDragging { get { return dragging; } }

        public Camera myCamera;
        public Image portrait;
        public Text nameText;
        public Text areaText;
        public Text timeText;
        public Transform nodes;
        public Terrain terrain;
        public GameObject markerPrefab;
        public Button exitButton;

        public DialogueUi dialogueUi;

        DateTime curTime;

        AreaData areaData;

        NodeData exitNode = null;

        bool dragging;

        /// <summary>
        /// GUID that InitArea(GameObject) uses to look up the area data, so it must match the asset
        /// the pending request yields.
        /// </summary>
        GUID asyncArea;
        /// <summary>
        /// A non-null value means a load is pending; it is cleared after the area is built so the
        /// build happens once.
        /// </summary>
        ResourceRequest areaLoadRequest;

        public void Start()
        {
            dialogueUi.Hide();
            InitPlayer();
            InitArea();
            UpdateTime();
        }

        public void Update()
        {
            UpdateTime();
            UpdateAsyncLoadRequest();
        }

        private void UpdateAsyncLoadRequest()
        {
            if( areaLoadRequest != null && areaLoadRequest.isDone )
            {
                InitArea(areaLoadRequest.asset as GameObject);
                areaLoadRequest = null;
            }
        }

        void InitPlayer()
        {
        }

        void InitArea()
        {
        }

        void AsyncLoadArea(GUID areaguid)
        {
            asyncArea = areaguid;

            // get area data first
            WorldDatabase wd = MTSingleton<WorldDatabase>.Instance;
            wd.GetArea(areaguid);

            XDebug.LogError("NOT IMPLEMENTED");
        }

        void InitArea(GameObject areaAsset)
        {
            // The old terrain object is destroyed before the new area is instantiated, and the
            // field is then pointed at the new one.
            if (terrain != null)
            {
                Destroy(terrain.gameObject);
            }

            WorldDatabase wd = MTSingleton<WorldDatabase>.Instance;
            areaData = wd.GetArea(asyncArea);

            GameObject areaInstance = Instantiate<GameObject>(areaAsset);

            // The asset's root must carry a Terrain, because InitNode reads its size and samples
            // its heights.
            terrain = areaInstance.GetComponent<Terrain>();
            terrain.transform.localPosition = Vector3.zero;

            areaText.text = Localization.Get(areaData.name);

            // Nodes are built only after terrain is assigned, since InitNode clamps and samples
            // against it.
            InitNodes();
        }


        void InitNodes()
        {
            // The exit is reset first, so an area with no node at (0,0) shows no exit button. If
            // several such nodes exist, the last one enumerated wins.
            exitButton.gameObject.SetActive(false);
            exitNode = null;

            nodes.gameObject.DestroyChildren();

            foreach (KeyValuePair<GUID, NodeData> pair in MTSingleton<WorldDatabase>.Instance.nodedb.byguid)
            {
                if (pair.Value.area == areaData.guid)
                {
                    // A node at exactly (0,0) is the area exit and gets no marker.
                    if (pair.Value.x == 0 && pair.Value.y == 0)
                    {
                        exitNode = pair.Value;
                        exitButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        InitNode(pair.Value);
                    }
                }
            }
        }

        void InitNode( NodeData nodeData )
        {
            MapNode node = UnityEngine.Object.Instantiate<GameObject>(markerPrefab).GetComponent<MapNode>();

            // Node coordinates are clamped to the terrain extent. With size.x 500, x 620 becomes
            // 500 and x -10 becomes 0.
            float x = XMath.Clamp(nodeData.x, 0, terrain.terrainData.size.x);
            float z = XMath.Clamp(nodeData.y, 0, terrain.terrainData.size.z);

            // The sample point sits at the terrain's top height; SampleHeight returns the ground
            // height at x,z, and zoffs lifts the marker above it.
            Vector3 posinworld = new Vector3(x, terrain.terrainData.size.y, z);
            float pos_y = terrain.SampleHeight(posinworld) + nodeData.zoffs;

            node.Init(nodes, nodeData, new Vector3(x, pos_y, z));
        }

        void UpdateTime()
        {
            if (timeText != null)
            {
                curTime = DateTime.Now.ToLocalTime();
                // Two-digit fields, so 9:05:03 displays as "09:05:03".
                timeText.text = string.Format("{0:00}:{1:00}:{2:00}", curTime.Hour, curTime.Minute, curTime.Second);
            }
        }

        // Draggable
        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            float maxx = GlobalSingleton<GameDatabase>.Instance.worldData.MaxWorldScrollSpeedX;
            float maxz = GlobalSingleton<GameDatabase>.Instance.worldData.MaxWorldScrollSpeedZ;

            // The delta is negated, so dragging right moves the camera left. Each axis is clamped
            // by the max scroll speed: delta.x 30 with a max of 20 gives dx -20.
            float dx = XMath.Clamp(-eventData.delta.x, -maxx, maxx);
            float dz = XMath.Clamp(-eventData.delta.y, -maxz, maxz);

            float posx = myCamera.transform.position.x + dx * GlobalSingleton<GameDatabase>.Instance.worldData.WorldScrollSenstivityX * Time.deltaTime;
            // The result is scaled by sensitivity and frame time, then held inside fixed map
            // bounds (x 200–360, z 20–160).
            posx = XMath.Clamp(posx, 200f, 360f);

            float posz = myCamera.transform.position.z + dz * GlobalSingleton<GameDatabase>.Instance.worldData.WorldScrollSenstivityZ * Time.deltaTime;
            posz = XMath.Clamp(posz, 20f, 160f);

            myCamera.transform.position = new Vector3(posx, myCamera.transform.position.y, posz);
        }    

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }
     
        public void GoArea(NodeData nodedata)
        {
        }

        public void ExecuteNodeFunc(NodeData nodeData)
        {
            NodeFunc func = nodeData.nodefunc;
            // Only GoArea is dispatched; any other NodeFunc does nothing.
            switch (func)
            {
                case NodeFunc.GoArea:
                    WorldPlane.Instance.GoArea(nodeData);
                    break;
            }
        }

        public void OnExitButtonClick()
        {
            // The exit button is shown only when InitNodes has set exitNode.
            ExecuteNodeFunc(exitNode);
        }

    }
}
