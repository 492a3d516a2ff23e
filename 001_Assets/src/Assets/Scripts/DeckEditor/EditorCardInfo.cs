/*
 * Describes one card entry for the deck editor, with its GUID, counts and display flags; the
 * card's data is fetched from the CardDatabase singleton on first use and cached.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	[Serializable]
	public class EditorCardInfo
	{
		public GUID		cardguid;
		public uint 	Count;
		public uint 	CountInCollection;
		public uint 	CountInDeck;
		public bool 	isOwned;
		public bool 	isNew;
		public bool 	allowGallery;
        public bool     phantom;
        public int      index;

		CardData		data;

		public EditorCardInfo() 
		{
			cardguid = GUID.Invalid;
			Count = 0;
			CountInCollection = 0;
			CountInDeck = 0;
			isOwned = false;
			isNew = false;
			allowGallery = false;
            phantom = false;
            index = -1;
        }
		public EditorCardInfo(GUID guid, uint count = 0, bool owned = false, bool gallery = false, bool phantom =false)
		{
            cardguid          = guid;
			Count             = count;
			CountInDeck       = 0;
			CountInCollection = 0;
			isOwned           = owned;
			isNew             = false;
			allowGallery      = gallery;
            this.phantom      = phantom;
            index             = -1;
        }

		public CardData		Data
		{
			// The lookup passes an empty second argument; a null result leaves data null, so the
			// lookup runs again on the next read.
			get { return data != null ? data : data = MTSingleton<CardDatabase>.Instance.GetCardData(cardguid, ""); }

		}
		public bool			IsFullArt
		{
			// Reads the cached field rather than Data, so this is false until Data has been read
			// once.
			get { return data != null ? data.IsFullArt : false; }
		}
	}
}
