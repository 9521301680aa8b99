/*
 * Painter for grips that move along their own axis. It shows the measurement label whenever the
 * text is updated, and fills it from grip.UpdateMeasurementText(offset) only when the offset is
 * non-negligible.
 */
using System;
using UnityEngine;

namespace IxvoVo.Tweakers {
    class TranslateGripHeightPainter : AnchorBasedGripTweakerPainter {
	    public override void UpdateMeasurementText(Grip grip, float offset, Vector3 dragPos)
	    {
		    DefaultGripTweakerPainterData gripTweakerPainterData = GetOrCreateGripTweakerPainterData(grip.gameObject);
		    if (gripTweakerPainterData.measurementText != null)
		    {
			    gripTweakerPainterData.measurementText.SetActive(true);
			    // Offsets within 0.001 of zero show an empty label, so tiny drags display nothing.
			    if (Math.Abs(offset) > 0.001)
			    {
				    gripTweakerPainterData.measurementText.GetComponent<TextMesh>().text = grip.UpdateMeasurementText(offset);
			    }
			    else
			    {
				    gripTweakerPainterData.measurementText.GetComponent<TextMesh>().text = "";
			    }

		    }
	    }
    }
}
