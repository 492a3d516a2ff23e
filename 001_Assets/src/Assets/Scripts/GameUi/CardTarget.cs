using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Marks a place in the scene where a card flies to (a player's burn and cast targets, the summon target): its transform.
	/// </summary>
	public class CardTarget : MonoBehaviour
	{
	}
}
