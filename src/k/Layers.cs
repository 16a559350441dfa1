/*      Layers      */
namespace k {
    /// <summary>
    /// Fixed layer indices, each a value from 0 to 31 for the bit masks built below.
    /// </summary>
    public static class Layers {
        public const int DEFAULT		    	= 0;
        public const int TRANSPARENT_FX    		= 1;
        public const int IGNORE_RAYCAST    		= 2;
        public const int WATER		    		= 4;
        public const int UI					= 5;
        public const int ENEMY			    	= 8;
        public const int PLAYER					= 9;
        public const int KILL_ENEMY				= 10;
        public const int KILL_PLAYER			= 11;
        public const int ENEMYSHIELD    		= 12;
        public const int RAGDOLL				= 13;
        public const int PICKUP					= 14;
        public const int BLOCK_ENEMY			= 15;
        public const int BLOCK_CHARACTER		= 16;
        public const int ENEMY_PRONE    		= 17;
        public const int PLAYERSHIELD   		= 18;
        public const int BLOCK_PLAYER   		= 19;
        public const int FXBREAK    			= 20;
        public const int GHOST  			    = 21;
        public const int BREAKABLE	    		= 22;

        /// <summary>
        /// ORs one bit per listed layer into a mask, and &amp; 31 keeps each shift inside an int's
        /// 32 bits. Example: onlyIncluding(ENEMY, PLAYER) is (1&lt;&lt;8)|(1&lt;&lt;9) = 768.
        /// Duplicates change nothing, and an empty list gives 0.
        /// </summary>
        public static int onlyIncluding(params int[] layers)
        {
            int layer = 0;
            for (int i = 0; i < layers.Length; i++)
                layer = layer | (1 << (layers[i] & 31));
            return layer;
        }

        /// <summary>
        /// Inverts the mask, so everythingBut(PLAYER) sets every bit except bit 9, and an empty
        /// list gives -1, meaning all layers.
        /// </summary>
        public static int everythingBut(params int[] layers)
        {
            return ~onlyIncluding(layers);
        }
    }
}
