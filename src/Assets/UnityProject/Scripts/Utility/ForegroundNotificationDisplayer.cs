/*
 * Keeps its game object alive across scene loads by marking it DontDestroyOnLoad when it wakes.
 */
using UnityEngine;

namespace BrassUnity
{
	public class ForegroundNotificationDisplayer : MonoBehaviour
	{
		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
