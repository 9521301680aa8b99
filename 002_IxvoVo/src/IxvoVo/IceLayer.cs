namespace IxvoVo
{
    /// <summary>
    /// A design layer and its transparency (0 opaque, 1 hidden).
    /// </summary>
    public class IceLayer
    {
        public string LayerID { get; private set; }
        public float Transparency { get; private set; }

        public IceLayer(string layerID, float transparency)
        {
            LayerID = layerID;
            Transparency = transparency;
        }

        public void SetTransparency(float transparency)
        {
            Transparency = transparency;
        }
    }
}
