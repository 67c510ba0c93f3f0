/*
 * MonoBehaviour carrying a recipe type and a speed factor that defaults to one.
 */
using UnityEngine;

public class AssemblerDesc : MonoBehaviour
{
    public ERecipeType recipeType;

    public float speedf = 1f;
}
