/*
 * Callback contract through which a finished Sprite is handed to the requester.
 */
using UnityEngine;

namespace IxvoVo
{
    public interface SpriteRequester
    {
        void updateSprite(Sprite sprite);
    }
}
