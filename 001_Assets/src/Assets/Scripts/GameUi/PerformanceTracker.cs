using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Diagnostics;
using BrisaTec.Util;

using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace BrisaTec.Ccg {
	public class PerformanceTracker : GlobalSingleton<PerformanceTracker> {
		public GameObject Panel;
		public UnityEngine.UI.Text CurFps;
		public UnityEngine.UI.Text MinFps;
		public UnityEngine.UI.Text MaxFps;
		public Graph Graph;
		public UnityEngine.UI.Text CurMem;
		public UnityEngine.UI.Text MaxMem;
		public UnityEngine.UI.Text Resolution;
		public UnityEngine.UI.Text Settings;

		float[] history;
		float timeInPeriod;
		float framesInPeriod;
		float watchBegin; 
		int watchFrames; 

		public static CreationParams GetCreationParams(){
			return new CreationParams{
				AutoInstantiate = false,
				DefaultPrefab = GameDatabase.Instance.prefabs.PerformanceTracker
			};
		}

		public override bool Awake() {
			
			if( !base.Awake() ){
				return false;
			}

			MemoryChecker.Initialize(200L * 1024 * 1024,			/*the initial highwater memory mark to return */
									 10L * 1024 * 1024			/*the used memory mark delta to signal a new highwater mark*/
									 );

			/* Register a <code>MemoryStats</code> handler to listen for new used memory highwater marks */
			MemoryChecker.OnNewUsedMemoryHighwaterMark += Instance.onNewUsedMemoryHighwaterMark;

			long sampleSize = Math.Max( 60L , 1L );
			history = new float[sampleSize];

			//init all the vals for the first sample
			for( int i = 0; i < history.Length; ++i ){
				history[i] = 0.0f;
			}

			timeInPeriod = 0;
			framesInPeriod = 0;
			watchBegin = Time.unscaledTime;
			
			return true;
		}

		public void Start() {
			if(Panel != null) {
				Panel.SetActive(false);
			}
		}

		public void SetVisible(bool visible) {
			if (XDebug.Verify(Panel != null)) {
				Panel.SetActive(visible);
				// If this is enabled this frame, update the data.
				if (Panel.activeSelf)
				{
					updatePanelData();
				}
			}
		}

		public bool IsVisible() {
			return Panel != null && Panel.activeSelf;
		}

		public void ToggleVisible() {
			SetVisible(!IsVisible());
		}

		private void updatePanelData()
		{
			float fps_max = 0.0f;
			float fps_min = 0.0f;
			float a;
			float b;
			MemoryStats m;

			//find the max and min 
			foreach( float e in history ){
				fps_max = XMath.Max(e, fps_max) ;
				
				//make sure the min isn't counting 0
				a = fps_min; b = e;

				bool amn = a <= 0.0f;
				bool bmn = b <= 0.0f;
				
				if( amn && bmn ){
					fps_min = 0;
				}else if( amn && !bmn ){
					fps_min = b;
				}else if( !amn && bmn ){
					fps_min = a;
				}else{
					fps_min = XMath.Min(a,b);
				}
			}

			//cache our FPS samples in the graph - display speed is independent of update rate
			if (XDebug.Verify(Graph != null)) {
				Graph.UpdateData(history,0.0f, fps_max);
				CanvasMesh graphMesh = Graph.GetComponent<CanvasMesh>();
				if (graphMesh) {
					graphMesh.Reset();
				}
			}

			//log our fps
			if (XDebug.Verify(CurFps != null)) {
				float cur_time = history[history.Length-1];
				CurFps.text = string.Format("{0}<size=12> ({1}ms)</size>", cur_time.ToString("0"), (1000/XMath.Max(cur_time,0.001f)).ToString("F1"));
			}

			if (XDebug.Verify(MaxFps != null)) {
				MaxFps.text = fps_max.ToString("0");
			}

			if (XDebug.Verify(MinFps != null)) {
				MinFps.text = fps_min.ToString("0");
			}
			
			//mem stats
			m = MemoryChecker.GetMemoryStats();
			if (XDebug.Verify(CurMem != null)) {
				long mb = (m.usedMemorySize / 1024) / 1024;
				CurMem.text = mb.ToString();
			}

			if (XDebug.Verify(MaxMem != null)) {
				long mb = (m.usedMemoryHighwaterMark / 1024) / 1024;
				MaxMem.text = mb.ToString();
			}

			if (XDebug.Verify(Resolution != null)) {
				Resolution.text = string.Format("{0} x {1} x {2} ({3}dpi)", Screen.width, Screen.height, Screen.currentResolution.refreshRate, ScreenSizeCanvasScaler.EstimateViewportDpi());
			}
		}

		private void Update()
		{
			MemoryChecker.UpdateMemoryStats(SceneManager.GetActiveScene().name);

			if (history != null) {
				timeInPeriod += Time.deltaTime;
			
				if(timeInPeriod > 1.0/1.0f){
					for(int i = 1; i < history.Length; ++i){
						//top is farther to the left and tail will be right
						history[i - 1] = history[i];
					}

					history[history.Length - 1] = framesInPeriod / timeInPeriod;
					timeInPeriod = 0;
					framesInPeriod = 0;
				}
				else{
					framesInPeriod++;
				}
			
				//only update our data when we see the panel
				if (IsVisible()) {
					updatePanelData();
				}
			}

			watchFrames++;
		}

		public void BeginWatch() {
			watchBegin = Time.unscaledTime;
			watchFrames = 0;
		}

		public void EndWatch(string context) {
			float watchT = Time.unscaledTime - watchBegin;
			float watchLerp = (float)watchFrames / watchT;
			ClientController.LogToServer(LogLevel.Production, "FPS for {0} = {1}, time = {2}, resolution = ({3}, {4})", context, Mathf.RoundToInt(watchLerp), Mathf.RoundToInt(watchT), Screen.width, Screen.height);
		}

		/// <summary>
		/// A MemoryStats handler to observe new memory highwater marks.
		/// </summary>
		private void onNewUsedMemoryHighwaterMark(MemoryStats memoryStats) {
			ClientController.LogToServer(LogLevel.Info, "New used memory highwater mark: {0} MB @ {1}", memoryStats.usedMemoryHighwaterMark / 1024 / 1024, memoryStats.usedMemoryHighwaterContext ?? "unknown");
		}
	}
}
