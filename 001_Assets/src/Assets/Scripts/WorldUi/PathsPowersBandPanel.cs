/*
 * Fills two scroll views each time the panel is shown: one with path relics and one with power
 * relics from the card database, leaving out hidden and default relics.
 */
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class PathsPowersBandPanel : XBandPanel<PathsPowersBandPanel>
	{
		public RelicScrollView PathsScroll;
		public RelicScrollView PowersScroll;

		protected override void Start()
		{
			base.Start();
		}

		public override void Show(bool immediate = false, object param = null)
		{
			base.Show(immediate, param);


			List<GUID> modelList = new List<GUID>();
			foreach (var card in MTSingleton<CardDatabase>.Instance.Relics.Paths)
			{
				if (!card.Hide && !MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(card.guid))
					modelList.Add(card.guid);
			}

			if (XDebug.Verify(PathsScroll != null))
				PathsScroll.Init(modelList, ClientController.Instance.HasRelics ? ClientController.Instance.UnlockedRelics : null);


			modelList = new List<GUID>();
			foreach (var card in MTSingleton<CardDatabase>.Instance.Relics.Powers)
			{
				if (!card.Hide && !MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(card.guid))
					modelList.Add(card.guid);
			}

			if (XDebug.Verify(PowersScroll != null))
				PowersScroll.Init(modelList, ClientController.Instance.HasRelics ? ClientController.Instance.UnlockedRelics : null);


		}
	}
}
