/*
 * Applies the six preset values a–f to the sliders and to the line chart in one pass, with
 * PedalMapPresetController.isSettingPreset raised for the whole pass. Start must already have
 * collected the sliders.
 */
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

public class FillupLineChartMap : MonoBehaviour
{

	[Range(0, 2)]
	public int preset = 0;

	public float a;
	public float b;
	public float c;
	public float d;
	public float e;
	public float f;
	
	
	

	public Slider[]sliders;

	public GameObject slidersParent;


	public LineChart LineChartObject;

    public ResponseCurveSliderController curveController;


	// Start is called before the first frame update
	void Start()
	{
		// true includes inactive children. sliders[0..5] follow hierarchy order, and at least six
		// are needed.
		sliders = slidersParent.transform.GetComponentsInChildren<Slider>(true);

	}

	float[]newdata = new float[6];

	public void SetPresetOnUI()
	{
		//tell code that Preset is being set
		PedalMapPresetController.isSettingPreset = true;
		
		newdata[0] = a;
		newdata[1] = b;
		newdata[2] = c;
		newdata[3] = d;
		newdata[4] = e;
		newdata[5] = f;

        sliders[0].value = a;
        sliders[1].value = b;
        sliders[2].value = c;
        sliders[3].value = d;
        sliders[4].value = e;
        sliders[5].value = f;



		// The chart receives a copy in newdata; the sliders were set before this call.
		LineChartObject.editentry(newdata);

		PedalMapPresetController.isSettingPreset = false;
		
	}
}
