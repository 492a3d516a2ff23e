// The host's part for the scenes of runs (what Unity reads from their scene files): the Draft scene and the Crucible map.
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
	// The Draft scene's roots: Draft on its canvas with its options, its picks (their scroll, content, count text and drop
	// target), its stats toggle, zoom target, histogram and top bar; the camera; the picks' slug prefab.
	private static Draft BuildDraftScene()
	{
		var root = new GameObject("Draft", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		Part<Camera>(root.transform, "Main Camera").tag = "MainCamera";
		var draft = root.AddComponent<Draft>();
		draft.DraftOptionContainer = Part<DraftOptionContainer>(root.transform, "Options");
		draft.DraftOptionContainer.Draft = draft;
		var picks = draft.DraftPicksContainer = Part<DraftPicksContainer>(root.transform, "Picks");
		picks.Draft = draft;
		picks.RowCount = 2;
		picks.CountText = Part<TypogenicText>(picks.transform, "Count");
		picks.ScrollRect = Part<ScrollRect>(picks.transform, "Scroll");
		picks.ScrollRect.viewport = Part<RectTransform>(picks.ScrollRect.transform, "Viewport");
		picks.Content = picks.ScrollRect.content = Part<RectTransform>(picks.ScrollRect.viewport, "Content");
		picks.DropTarget = Filled<Image>(picks.transform, "DropTarget");
		// the picks' slug prefab (GameDatabase's), with its texts and images
		GameDatabase.Instance.prefabs.CardSlug = Filled<CardSlug>(Filled<RectTransform>(null, "Prefabs"));
		GameDatabase.Instance.prefabs.CardSlug.gameObject.AddComponent<LerpToggleEditorCard>();
		draft.StatsToggle = Part<DraftPicksContainerResizer>(root.transform, "Stats");
		draft.StatsToggle.RectTransform = draft.StatsToggle.gameObject.AddComponent<RectTransform>();
		draft.ZoomTarget = Part<Transform>(root.transform, "ZoomTarget");
		draft.CardHistogram = BuildHistogram(root.transform);
		BuildTopBar(root.transform);
		root.SetActive(true);
		return draft;
	}

	// The Crucible scene's roots: the camera on its target, CrucibleController with its node and connector parents, the
	// zoom target and occlusion volume, the engage and back buttons (wired as the scene wires them, hidden until a node is
	// zoomed), and the node, connector and gold reward (with its text) prefabs (GameDatabase's).
	private static CrucibleController BuildCrucibleScene()
	{
		var root = new GameObject("CrucibleController");
		root.SetActive(false);
		var controller = root.AddComponent<CrucibleController>();
		controller.MainCameraTarget = Part<Transform>(root.transform, "MainCameraTarget");
		Part<Camera>(controller.MainCameraTarget, "Main Camera").tag = "MainCamera";
		controller.NodeZoomTarget = Part<Transform>(root.transform, "NodeZoomTarget");
		controller.ConnectorsParent = Part<Transform>(root.transform, "Connectors");
		controller.NodeParent = Part<Transform>(root.transform, "Nodes");
		controller.RewardTarget = Part<Transform>(root.transform, "RewardTarget");
		controller.ZoomOcclusionVolumeScalar = Part<Transform>(root.transform, "ZoomOcclusionVolumeScalar");
		controller.ZoomOcclusionVolume = Part<BoxCollider>(controller.ZoomOcclusionVolumeScalar, "ZoomOcclusionVolume");
		controller.EngageButton = Part<Button>(root.transform, "EngageButton");
		controller.EngageButton.gameObject.AddComponent<Animator>();
		controller.EngageButton.onClick.AddListener(controller.OnEngageButtonClicked);
		controller.BackButton = Part<Button>(root.transform, "BackButton");
		controller.BackButton.onClick.AddListener(controller.OnBackeButtonClicked);
		controller.EngageButton.gameObject.SetActive(false);
		controller.BackButton.gameObject.SetActive(false);
		var prefabs = Part<Transform>(root.transform, "Prefabs");
		prefabs.gameObject.SetActive(false);
		var node = Part<CrucibleNode>(prefabs, "CrucibleNode");
		node.NodeDescriptionText = Part<TypogenicText>(node.transform, "NodeDescriptionText");
		GameDatabase.Instance.prefabs.CrucibleNode = node;
		GameDatabase.Instance.prefabs.CrucibleNodeConnector = Part<CrucibleNodeConnector>(prefabs, "CrucibleNodeConnector");
		var gold = GameDatabase.Instance.prefabs.CrucibleRewardGoldPieces = Part<CrucibleRewardGoldPieces>(prefabs, "CrucibleRewardGoldPieces");
		gold.Text = Part<TypogenicText>(gold.transform, "Text");
		root.SetActive(true);
		return controller;
	}
}
