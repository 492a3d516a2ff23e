/*
 * Plain data classes describe an overlay's view of the game and a message that carries it. A game
 * state holds a version, a scene and a list of entities. Each entity has a hotspot type, two
 * identifiers, a rectangle, and optional tooltips and contained subentities. A message wraps a
 * string payload with its targets.
 */
namespace BrisaTec.Ccg {
    using System.Collections.Generic;

    using BrisaTec.Util;

    using UnityEngine;

    class TwitchOverlayGameState
    {
        public int version;
        public TwitchOverlayGameStateScene scene;
        public List<TwitchOverlayEntity> entities;

        TwitchOverlayGameState()
        {
        }

        /// <summary>
        /// Leaves entities null, so callers must assign the list before adding to it.
        /// </summary>
        public TwitchOverlayGameState(int version, TwitchOverlayGameStateScene scene)
        {
            this.version = version;
            this.scene = scene;
        }
    }

    class TwitchOverlayTooltip
    {
        public string title;
        public string description;
        public string[] values;

        /// <summary>
        /// With no trailing arguments, values is an empty array; an explicit null argument leaves
        /// it null.
        /// </summary>
        public TwitchOverlayTooltip(string title, string description, params string[] values)
        {
            this.title = title;
            this.description = description;
            this.values = values;
        }
    }

    class TwitchOverlayContainedEntity
    {
        public IID iid;
        public GUID guid;
        public List<TwitchOverlayTooltip> tooltips;

        TwitchOverlayContainedEntity()
        {
        }

        /// <summary>
        /// Tooltips stay null here until assigned.
        /// </summary>
        public TwitchOverlayContainedEntity(IID iid, GUID guid)
        {
            this.iid = iid;
            this.guid = guid;
        }
    }

    class TwitchOverlayEntity
    {
        public TwitchOverlayHotspotType type;

        public IID iid;

        public GUID guid;

        public float x;
        public float y;
        public float width;
        public float height;
        public List<TwitchOverlayTooltip> tooltips;
        public List<TwitchOverlayContainedEntity> subentities;

        TwitchOverlayEntity()
        {
        }

        public TwitchOverlayEntity(TwitchOverlayHotspotType type, IID iid, GUID guid, float x, float y, float width, float height)
        {
            this.type = type;
            this.iid = iid;
            this.guid = guid;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Z components are dropped: pos (1,2,3) and size (4,5,6) give x=1, y=2, width=4, height=5.
        /// </summary>
        public TwitchOverlayEntity(TwitchOverlayHotspotType type, IID iid, GUID guid, Vector3 pos, Vector3 size)
            : this(type, iid, guid, pos.x, pos.y, size.x, size.y)
        {
        }

        public void AddTooltip(string title, string description, params string[] values)
        {
            // The tooltips field is passed by reference so the helper can assign it, and the new
            // tooltip is added to the list it returns.
            XList.GetAndCreateIfNull(ref tooltips).Add(new TwitchOverlayTooltip(title, description, values));
        }
    }

    class TwitchPubSubMessage
    {
        /// <summary>
        /// Each message starts with this content type; message is a string, so any JSON must
        /// already be serialized text.
        /// </summary>
        public string content_type = "application/json";
        public string message;
        public TwitchPubSubMessageTarget[] targets;

        public TwitchPubSubMessage(string message, params TwitchPubSubMessageTarget[] targets)
        {
            this.message = message;
            this.targets = targets;
        }
    }
}
