/*
 * Band panel for the community screen that, on Show, fills Container with a CommunityPanel and
 * SocialLogContainer with a SocialLogPanel, and on Hide hides that CommunityPanel. Parameters
 * given to InstantiateAndShow reach Show either through the existing instance's panelParams or,
 * when no instance exists yet, through the static pendingPanelParams.
 */
namespace BrisaTec.Ccg
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using BrisaTec.Util;
	
	
	public class CommunityBandPanel : XBandPanel<CommunityBandPanel>
	{
		public Transform Container;
		public Transform SocialLogContainer;
		public CommunityPanel CommunityPanelPrefab;
		public SocialLogPanel SocialLogPrefab;
		CommunityPanelParams panelParams;
		static CommunityPanelParams pendingPanelParams;
		
		public static bool InstantiateAndShow(CommunityBandPanel prefab, Transform parent, object panelParams, bool pushed, bool immediate = false)
		{
			if (instance != null)
			{
				// The as cast turns parameters of any other type into null.
				instance.panelParams = panelParams as CommunityPanelParams;
				return InstantiateAndShow(EPanel.Community, prefab, parent, pushed, immediate);
			}
			else
			{
				// Without an instance there is nowhere to store the parameters, so they are held
				// statically during the base call and cleared afterwards, so that later shows
				// don't reuse them.
				pendingPanelParams = panelParams as CommunityPanelParams;
				bool shown = InstantiateAndShow(EPanel.Community, prefab, parent, pushed, immediate);
				pendingPanelParams = null;
				if (shown)
				{
					return true;
				}
				return false;
			}
		}
		
		public override void Show(bool immediate = false, System.Object param = null)
		{
			base.Show(immediate, param);
			if (XDebug.Verify(Container != null && CommunityPanelPrefab != null))
			{
				CommunityPanel.Show(CommunityPanelPrefab, Container, panelParams ?? pendingPanelParams);
				// Clearing makes a later Show without new parameters pass null unless pending ones
				// are set.
				panelParams = null;
			}
			if (XDebug.Verify(SocialLogContainer != null && SocialLogPrefab != null))
			{
				SocialLogPanel.Show(SocialLogPrefab, SocialLogContainer);
			}
		}
		
		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);
			if (XDebug.Verify(Container != null))
			{
				if (CommunityPanel.IsInstantiated)
				{
					CommunityPanel.Instance.Hide(immediate);
				}
			}
		}
	}
}
