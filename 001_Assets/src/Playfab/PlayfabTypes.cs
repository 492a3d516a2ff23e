namespace BrisaTec.Ccg {
	using Newtonsoft.Json;
}
