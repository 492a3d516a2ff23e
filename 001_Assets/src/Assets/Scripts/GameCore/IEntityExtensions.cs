using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>What any board entity can give through its IEntity.</summary>
	public static class IEntityExtensions
	{
		/// <summary>The board object of the entity (null when it is not one).</summary>
		public static MonoBehaviour ToMonoBehaviour( this IEntity entity )
		{
			return entity as MonoBehaviour;
		}
	}
}
