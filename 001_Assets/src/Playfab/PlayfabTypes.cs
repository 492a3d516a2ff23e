namespace BrisaTec.Ccg {
	using PlayFab.ServerModels;
	using Newtonsoft.Json;
}
