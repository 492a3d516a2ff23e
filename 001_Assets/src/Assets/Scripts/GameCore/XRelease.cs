#pragma warning disable 66219

namespace BrisaTec.Ccg {
}
