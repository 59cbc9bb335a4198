/*
 * Marks a popup class with the scene file path it loads and the ScreenConstructor mode that builds
 * it. SharedCM is the default when no mode is given.
 */
using System;

namespace BrivaRix.Common.Screens.Popups
{
    public class SceneResourceAttribute : Attribute
    {
        public string ResourcePath { get; private set; }
        public ScreenConstructor Ctor { get; private set; }
        public SceneResourceAttribute(string resourcePath, ScreenConstructor ctor = ScreenConstructor.SharedCM)
        {
            ResourcePath = resourcePath;
            Ctor = ctor;
        }
    }
}
