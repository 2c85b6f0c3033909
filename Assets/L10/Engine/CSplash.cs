using UnityEngine;

namespace L10.Engine
{
	/// <summary>
	/// Switches the splash objects off and the launch objects on at start.
	/// </summary>
	public class CSplash : MonoBehaviour
	{
		public static string WWW_PREFIX = string.Empty;
		public GameObject[] activeWhenDone;	// object to activate when done
		public GameObject[] deactiveWhenDone;  // object to deactivate when done
		
		public string movieTexutreName;
		public float maxTime 	= 5.0f; // play at most this long
		public Camera cam;

		private bool gameLaunched	= false;

        void Start()
        {
            LaunchGame();
        }

        void LaunchGame()
        {
            if (!gameLaunched)
            {
                gameLaunched = true;

                foreach (GameObject g in deactiveWhenDone)
                {
                    g.SetActive(false);
                }

                foreach (GameObject g in activeWhenDone)
                {
                    g.SetActive(true);
                }
            }
        }
	}
}
