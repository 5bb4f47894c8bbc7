using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour wheel: the angle around the frame centre gives hue, the distance between two ring radii
/// gives saturation, and the brightness slider scales value. Picks are stored in PlayerPrefs as
/// texture pixel coordinates.
/// </summary>
public class ColorPicker : MonoBehaviour{
    public bool isDraggable = false;
    public ColorStyleNames defaultColor;
    public Color actualColor;
    public Color colorHSVTest;
    public Color pickedColor = Color.white;
    int actualColorPositionX;
    int actualColorPositionY;
    Texture2D texture;
    public GameObject pickerObj;
    public GameObject frame;
    public Image inside;
    public Image outside;
    [Range(0, 255)]
    public int alphaTolerancy;
    public Slider brightnessSlider;
    float brightnessValue;
    Color savedColor;
    public Vector3 positionCenter;
    
    // Start is called before the first frame update
    void Start(){
        RectTransform rectTransform = GetComponent<RectTransform>();
        positionCenter = new Vector3(this.transform.position.x + (rectTransform.rect.width / 2f) * (1 / GetComponent<RectTransform>().localScale.x) * (1 / GetComponentInParent<Canvas>().scaleFactor),
            this.transform.position.y + (rectTransform.rect.height / 2f) * (1 / GetComponent<RectTransform>().localScale.y) * (1 / GetComponentInParent<Canvas>().scaleFactor), 0);
    }

    private void Awake(){
        sizeDelta = GetComponent<RectTransform>().sizeDelta;
        canvas = GetComponentInParent<Canvas>();
        // GetPixel needs this sprite's texture to be readable (Read/Write enabled in Unity).
        texture = GetComponent<Image>().sprite.texture;
        pickedColor = ColorStyleUtil.instance.GetColorFromStyle(defaultColor);
    }

    void Update(){
        if (!colorChangedManually){
            // Until the user picks by hand, keep the marker on the coordinate found for the stored
            // colour.
            if (pickerObj.transform.localPosition.x != ColorCoordinate.x && pickerObj.transform.localPosition.y != ColorCoordinate.y)
            {
                pickerObj.transform.localPosition = ColorCoordinate;
            }
        }
    }

    public void OnEnter(){
        brightnessValue = brightnessSlider.value / brightnessSlider.maxValue;
        if (brightnessValue > 0.1){
            isDraggable = true;
        }
    }

    public void OnEndDrag(){
        // OnClick enables the RTT camera under this instance id. This handler and the others below
        // release it on drag end, pointer up, disable and destroy.
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }
    public void OnPointerUp(){
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }

    public void OnExit(){

    }

    public Vector2 dir;
    public float dist;
    public float distClamped;
    public float maxDistanceCompensationPercentage;
    public float minDistanceCompensationPercentage;
    public float allowedDist;
    public float minimumDistance;
    public float angle;
    public float saturationNormalized;
    public Vector2 coordinates;

    public Vector2 finalScale;
    Vector2 sizeDelta;
    Canvas canvas;
    Vector2 canvasScale;
    Vector2 ColorCoordinate;

    bool foundColorInTex;
    float startTimeColorLookup;
    float endTimeColorLookup;
    bool colorChangedManually = false;

    public void OnClick(){
        if (isDraggable){
            dir = Input.mousePosition - frame.transform.position;
            // Atan2(x, y) measures clockwise from straight up: (1,0) gives 90 and (-1,0) gives
            // -90, which becomes 270. Exactly 0 becomes 360, which is the same hue as 0.
            dist = Mathf.Sqrt(dir.x * dir.x + dir.y * dir.y); 
            angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            angle = angle > 0 ? angle : angle + 360;

            canvasScale = new Vector2(canvas.transform.localScale.x, canvas.transform.localScale.y);
            finalScale = new Vector2(sizeDelta.x * canvasScale.x, sizeDelta.y * canvasScale.y);
            // Ring radii are fractions of the on-screen width. With width 200, scale 1, max 0.5
            // and min 0.1, the radii are 100 and 20, and dist 60 gives saturation (60-20)/80 =
            // 0.5.
            allowedDist = finalScale.x * maxDistanceCompensationPercentage;
            minimumDistance = finalScale.x * minDistanceCompensationPercentage;
            distClamped = Mathf.Clamp(dist, minimumDistance, allowedDist);
            saturationNormalized = (distClamped - minimumDistance) / (allowedDist - minimumDistance);
            
            colorHSVTest = Color.HSVToRGB(angle / 360f, saturationNormalized, 1);

            if (dist <= allowedDist && dist >= minimumDistance)
            {
                actualColorPositionX = Mathf.RoundToInt((Input.mousePosition.x - this.transform.position.x) * (1 / GetComponent<RectTransform>().localScale.x) * (1 / GetComponentInParent<Canvas>().scaleFactor));
                // The offset runs negative below the transform's position. Adding the texture
                // height moves it into GetPixel's bottom-up row range.
                actualColorPositionY = Mathf.RoundToInt((Input.mousePosition.y - this.transform.position.y) * (1 / GetComponent<RectTransform>().localScale.y) * (1 / GetComponentInParent<Canvas>().scaleFactor)) + GetComponent<Image>().sprite.texture.height;
                actualColor = texture.GetPixel(actualColorPositionX, actualColorPositionY);
                pickerObj.transform.position = Input.mousePosition;
                colorChangedManually = true;
                
            }else if (dist > allowedDist){
                coordinates = new Vector2(frame.transform.position.x + allowedDist * Mathf.Sin(Mathf.PI / 180 * angle), frame.transform.position.y + allowedDist * Mathf.Cos(Mathf.PI / 180 * angle));
                pickerObj.transform.position = coordinates;
                colorChangedManually = true;
                actualColorPositionX = Mathf.RoundToInt((coordinates.x - this.transform.position.x) * (1 / GetComponent<RectTransform>().localScale.x) * (1 / GetComponentInParent<Canvas>().scaleFactor));
                actualColorPositionY = Mathf.RoundToInt((coordinates.y - this.transform.position.y) * (1 / GetComponent<RectTransform>().localScale.y) * (1 / GetComponentInParent<Canvas>().scaleFactor)) + GetComponent<Image>().sprite.texture.height;
                actualColor = texture.GetPixel(actualColorPositionX, actualColorPositionY);
            }
            else if (dist < minimumDistance){
                coordinates = new Vector2(frame.transform.position.x + minimumDistance * Mathf.Sin(Mathf.PI / 180 * angle), frame.transform.position.y + minimumDistance * Mathf.Cos(Mathf.PI / 180 * angle));
                pickerObj.transform.position = coordinates;
                colorChangedManually = true;
                actualColorPositionX = Mathf.RoundToInt((coordinates.x - this.transform.position.x) * (1 / GetComponent<RectTransform>().localScale.x) * (1 / GetComponentInParent<Canvas>().scaleFactor));
                actualColorPositionY = Mathf.RoundToInt((coordinates.y - this.transform.position.y) * (1 / GetComponent<RectTransform>().localScale.y) * (1 / GetComponentInParent<Canvas>().scaleFactor)) + GetComponent<Image>().sprite.texture.height;
                actualColor = texture.GetPixel(actualColorPositionX, actualColorPositionY);
            }
            // Reject see-through pixels, such as the corners outside the wheel. Tolerance 10
            // accepts alpha >= 245/255 (about 0.96). Tolerance 0 accepts only fully opaque pixels.
            if (actualColor.a >= ( 255 - alphaTolerancy) / 255f){

                pickedColor = actualColor;

                CalculateColorBasedOnBrightness();

                RTT3DCameraUtil.EnableRTT3DCamera(GetInstanceID());
                // The stored coordinates use the same row convention that
                // SetPickerPosBasedOnPickedColor writes.
                PlayerPrefs.SetInt("InvictaPedalLEDX", actualColorPositionX);
                PlayerPrefs.SetInt("InvictaPedalLEDY", actualColorPositionY);
				PlayerPrefs.Save();
            }
        }
    }

    public Color GetPixelAtCoordinate(int x, int y)
    {
        if(texture == null)
        {
            texture = GetComponent<Image>().sprite.texture;
        }

        return texture.GetPixel(x, y);
    }

    public void SetPickerPosBasedOnPickedColor()
    {
        if (texture == null)
        {
            texture = GetComponent<Image>().sprite.texture;
        }

        foundColorInTex = false;

        startTimeColorLookup = Time.realtimeSinceStartup;
        Debug.Log("Started looking for Pedal color in ColorPicker texture at " + startTimeColorLookup);
        // Full column-major scan with exact Color equality. It costs up to width*height GetPixel
        // calls, and it leaves the marker where it is if no pixel matches exactly.
        for (int i = 0; i < texture.width; i++)
        {
            for (int j = 0; j < texture.height; j++)
            {
                if (texture.GetPixel(i, j) == pickedColor)
                {
                    // Subtracting the height undoes the +height offset used in OnClick, giving a
                    // local position.
                    ColorCoordinate = new Vector2(i, j - texture.height);
                    endTimeColorLookup = Time.realtimeSinceStartup;
                    Debug.Log("Finished looking for Pedal color in ColorPicker texture at " + endTimeColorLookup + " with coordinates: " + ColorCoordinate);
                    foundColorInTex = true;
                    break;
                }
            }
            if (foundColorInTex)
            {
                break;
            }
            if (i == texture.width - 1)
            {
                endTimeColorLookup = Time.realtimeSinceStartup;
                Debug.Log("Didn't find Pedal color in ColorPicker texture at " + endTimeColorLookup);
            }
        }
        Debug.Log("This took " + ((endTimeColorLookup - startTimeColorLookup)*1000) + " milliseconds");


        if (foundColorInTex)
        {
            pickerObj.transform.localPosition = ColorCoordinate;
            
            PlayerPrefs.SetInt("InvictaPedalLEDX", (int)ColorCoordinate.x);
            // Add the height back so the stored row matches what OnClick stores.
            PlayerPrefs.SetInt("InvictaPedalLEDY", (int)ColorCoordinate.y + texture.height);
            PlayerPrefs.Save();
        }
    }

    public void SetPickerFromTextureCoordinate(int x, int y)
    {
        ColorCoordinate = new Vector2(x, y - texture.height);
        pickerObj.transform.localPosition = ColorCoordinate;
    }

    public void CalculateColorBasedOnBrightness()
    {
        float H, S, V;
        Color.RGBToHSV(actualColor, out H, out S, out V);
        // Hue and saturation are actualColor's own; the slider scales V. Slider 128 of max 255
        // halves V.
        V = V * (brightnessSlider.value / brightnessSlider.maxValue);
        colorHSVTest = Color.HSVToRGB(H, S, V);
        pickedColor = colorHSVTest;

        // Brightness is stored as a 0–1 fraction of the slider maximum.
        PlayerPrefs.SetFloat("InvictaPedalLEDBrightness", brightnessSlider.value / brightnessSlider.maxValue);
        PlayerPrefs.Save();
    }

    public void SetActualColor(Color color){
        actualColor = color;
        // Brightness must run first: it sets pickedColor, which the texture search then looks for.
        CalculateColorBasedOnBrightness();
        SetPickerPosBasedOnPickedColor();
    }

    public void SetDefaultColor(){
        SetActualColor(ColorStyleUtil.instance.GetColorFromStyle(defaultColor));
        
    }

    void OnDisable()
    {
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }

    void OnDestroy()
    {
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }
}
