/*
 * Works out which build index to load next from the active scene's build index.
 */
using UnityEngine.SceneManagement;

namespace k {
    public static class Scenes
    {
        public const string NEW_PROJECT = "New Project";
        public const int TOTAL_SCENES = 1;

        public static int nextSceneIndex()
        {
            int nextSceneIndex;
            // Build index 0 maps back to 0, and any other index n gives n + 1, so index 2 yields
            // 3.
            switch (SceneManager.GetActiveScene().buildIndex)
            {
                case 1 - 1: nextSceneIndex = 0; break;  // -1 : last
                default: nextSceneIndex = SceneManager.GetActiveScene().buildIndex + 1; break;
            }
            return nextSceneIndex;
        }
    }
}
