/*
 * Picks a Low, Medium or High quality tier once, from system and graphics memory sizes, in the
 * static constructor. Callers then pass a prefab so that its specially named children are switched
 * on or off to match that tier.
 */
using UnityEngine;

public class Quality
{
    public enum QualityType
    {
        Low, Medium, High
    }

    public static QualityType LEVEL = QualityType.Medium;

    static Quality()
    {
		// Either memory size being small is enough for Low, while High needs both above their
		// thresholds. Anything between stays Medium; for example, 1500 MB of system memory with
		// 512 MB of graphics memory gives Medium.
		if (SystemInfo.systemMemorySize < 1000 || SystemInfo.graphicsMemorySize < 70)
        {
            LEVEL = QualityType.Low;
        }
		else if (SystemInfo.systemMemorySize > 2000 && SystemInfo.graphicsMemorySize > 256)
        {
            LEVEL = QualityType.High;
        }

		Debug.Log("Quality: "+LEVEL);
    }

    public static void UpdateQualitySettings(GameObject prefabToAdjust)
    {
        // Only direct children named exactly "Medium Quality" or "High Quality" are touched, and
        // all other children keep their current active state.
        foreach (Transform child in prefabToAdjust.transform)
        {
            if (child.name == "Medium Quality")
            {
                if (Quality.LEVEL == QualityType.Medium ||
                    Quality.LEVEL == QualityType.High)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
            else if (child.name == "High Quality")
            {
                if (Quality.LEVEL == QualityType.High)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
