using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The board object (a Player, a Creature, ...) that shows the simulation entity of the subexpression; null when the
	/// board shows none.
	/// </summary>
	public class EvalSEntityToEntity<T> : EvalUnaryBase<ISEntity, T> where T : class
	{
		public EvalSEntityToEntity( IEval<ISEntity> subexpression ) : base( subexpression )
		{
		}

		public override T Evaluate( ref SActivationContext context )
		{
			var sentity = Subexpression.Evaluate( ref context );
			if ( sentity == null || !SceneSingleton<GameController>.IsInstantiated )
			{
				return null;
			}
			return SceneSingleton<GameController>.Instance.GetObject<MonoBehaviour>( sentity.Iid ) as T;
		}
	}
}
