/*
 * Creates the mod's UI once the SDK initializes; Create adds no elements.
 */
using SUI;
using UnityEngine;

namespace SonsOfTheFurrest;

public class SonsOfTheFurrestUi
{
    public static void Create()
    {
    }
}
