/*
 * Registers with HtrEnvironment on Start, using this object's Renderer if none is set, and can
 * swap its shared material or set two colors.
 */
using UnityEngine;

public class EnvironmentColorElement : MonoBehaviour
{
    public ColorTypes colorType;

    public Renderer renderer;

    private void Start()
    {
        if (!renderer)
        {
            renderer = GetComponent<Renderer>();
        }
        HtrEnvironment.Inst.RegisterElement(this);
    }

    public void SetMaterial(Material _mat)
    {
        renderer.sharedMaterial = _mat;
    }

    public void SetColor(Color c1, Color c2)
    {
        if(renderer)
        {
            // This goes through the renderer's own material instance, unlike SetMaterial.
            renderer.material.SetColor("_ColorA", c1);
            renderer.material.SetColor("_ColorB", c2);
        }
    }
}
