/*
 * Builds one shared instance of each painter and indexes them by painter-type string.
 * Grip.CreatePainter looks a type up in GripPainters and falls back to DefaultGripPainter, so
 * every grip of one type uses the same painter object and passes itself as the argument.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo.Tweakers {
    class GripPainterFactory {
        public Dictionary<string, GripPainter> GripPainters { get; }
        public GripPainter DefaultGripPainter { get; internal set; }
        public GripTweakerToolSet ToolSet { get; internal set; }

        public GripPainterFactory(GripTweakerToolSet toolSet) {
            GripPainters = new Dictionary<string, GripPainter>();
            ToolSet = toolSet;

            DefaultGripPainter = new DefaultGripTweakerPainter();
            registerGripPainter(Grip.DEFAULT_PAINTER, DefaultGripPainter);
            registerGripPainter(Grip.NULL_PAINTER, new NullGripTweakerPainter());
            registerGripPainter(Grip.ELNEMEX_WALLHEIGHT, new WallDimensionTweakerPainter());
            registerGripPainter(Grip.TRANSLATEGRIPXY_PAINTER, new TranslateGripXYPainter());
            registerGripPainter(Grip.TRANSLATEGRIPHEIGHT_PAINTER, new TranslateGripHeightPainter());
            registerGripPainter(Grip.ANCHOR_GRIP_PAINTER, new AnchorBasedGripTweakerPainter());

        }

        /// <summary>
        /// Uses the indexer, so registering a type twice replaces the earlier painter instead of
        /// throwing.
        /// </summary>
        private void registerGripPainter(string painterType, GripPainter painter) {
            GripPainters[painterType] = painter;
        }
    }
}
