/*
 * Holds one global graphics level, applies it to the Unity quality settings and frame rate, and
 * switches scene objects that are costly to render. The static constructor picks the level once:
 * iPhone starts at Low, and other platforms use the saved preference or, when no valid one exists,
 * a recommendation based on the GPU quality level. ChangeLevel saves the new level and then calls
 * RefreshCommon followed by RefreshSpecial. RefreshSpecial finds water, mirror, camera shading,
 * ambient lights and fireworks by scene path, switches each one for the level, and then runs the
 * callbacks registered through AddSpecialSetting for that level. The water, mirror and firework
 * objects are cached in static fields and searched again only when the cache is null.
 */
using System;
using System.Collections.Generic;
using Nd.PerformanceTool;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameProcess
{
    /// <summary>
    /// 全局特效设置类型
    /// </summary>
    public class GraphicSetting
    {
        /// <summary>
        /// PlayerPrefs key under which the level is stored as its int value.
        /// </summary>
        private const string PlayerPrefKey = "GraphicSetting_Level";

        public static GraphicLevel Level => _level;
        private static GraphicLevel _level;

        private static Action _lowActionAppend;
        private static Action _mediumActionAppend;
        private static Action _highActionAppend;

        static GraphicSetting()
        {
            // On iPhone any saved preference is ignored at startup.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _level = GraphicLevel.Low;
            }
            else
            {
                GraphicLevel level;
                if (ReadSetting(out level))
                {
                    _level = level;
                }
                else
                {
                    _level = GetRecommendLevel();
                }
            }
        }

        public static void ChangeLevel(GraphicLevel level)
        {
            _level = level;
            WriteSetting(level);
            RefreshCommon();
            RefreshSpecial();
        }

        public static void RefreshCommon()
        {
            // The level's int value is used as the quality level index, so the enum order has to
            // match the project's quality list; the render pipeline asset of that quality level
            // then becomes the active one.
            QualitySettings.SetQualityLevel((int)_level);
            GraphicsSettings.renderPipelineAsset = QualitySettings.renderPipeline;
            SetFrameRate(_level);
        }

        private static void SetFrameRate(GraphicLevel level)
        {
            // Low and Medium target 30 frames per second and High targets 60; any other value
            // leaves the target unchanged.
            switch (level)
            {
                case GraphicLevel.Low:
                    Application.targetFrameRate = 30;
                    break;
                case GraphicLevel.Medium:
                    Application.targetFrameRate = 30;
                    break;
                case GraphicLevel.High:
                    Application.targetFrameRate = 60;
                    break;
            }
        }

        /// <summary>
        /// Every object touched here is looked up in the scene that is currently loaded, so the
        /// call only has an effect after that scene is open.
        /// </summary>
        public static void RefreshSpecial()
        {
            SetWater(_level);
            SetReflection(_level);
            SetCameraShade(_level);
            SetLights(_level);
            SetFirework(_level);

            InvokeAppendAction(_level);
        }
        /// <summary>
        /// 追加阴影设置
        /// </summary>
        /// <param name="lowAction">低画质的设置</param>
        /// <param name="mediumAction">中画质的设置</param>
        /// <param name="highAction">高画质的设置</param>
        public static void AddSpecialSetting(Action lowAction, Action mediumAction, Action highAction)
        {
            // The delegates are combined, so each call adds more callbacks; nothing removes them,
            // and a callback added twice runs twice.
            _lowActionAppend += lowAction;
            _mediumActionAppend += mediumAction;
            _highActionAppend += highAction;
        }


        /// <summary>
        /// Cached once found; in Unity a destroyed object compares equal to null, so after a scene
        /// change the next call searches again.
        /// </summary>
        private static GameObject waterObj;

        private static void SetWater(GraphicLevel level)
        {
            if (waterObj == null)
            {
                // Two hierarchy paths are tried in turn; the water is hidden only at Low.
                waterObj = GameObject.Find("水面分级/StylizedWater2_高级");
            }
            if (waterObj == null)
            {
                waterObj = GameObject.Find("SceneRoot/StylizedWater2");
            }
            if (waterObj != null)
            {
                switch (level)
                {
                    case GraphicLevel.Low:
                        waterObj.SetActive(false);
                        break;
                    case GraphicLevel.Medium:
                        waterObj.SetActive(true);
                        break;
                    case GraphicLevel.High:
                        waterObj.SetActive(true);
                        break;
                }
            }
        }

        private static GameObject mirrorObj;
        private static void SetReflection(GraphicLevel level)
        {
            if (mirrorObj == null)
            {
                // The mirror is shown only at High.
                mirrorObj = GameObject.Find("Reflections/Mirror Plane");
            }
            if (mirrorObj == null)
            {
                mirrorObj = GameObject.Find("SceneRoot/Reflections");
            }
            if (mirrorObj != null)
            {
                switch (level)
                {
                    case GraphicLevel.Low:
                        mirrorObj.SetActive(false);
                        break;
                    case GraphicLevel.Medium:
                        mirrorObj.SetActive(false);
                        break;
                    case GraphicLevel.High:
                        mirrorObj.SetActive(true);
                        break;
                }
            }
        }

        private static Type _cameraShadeType;
        private static void SetCameraShade(GraphicLevel level)
        {
            Camera camera = Camera.main;
            if(camera == null)
            {
                return;
            }
            MonoBehaviour cameraShade = null;
            if(_cameraShadeType == null)
            {
                // The type is resolved by name through reflection, so no compile-time reference to
                // its assembly is needed. When the type cannot be found, GetType returns null,
                // this step is skipped, and the lookup is tried again on the next call.
                _cameraShadeType = Type.GetType("AkilliMum.SRP.Mirror.CameraShade, com.nd.nuget.mirrorshaders, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (_cameraShadeType != null)
            {
                if (camera.TryGetComponent(_cameraShadeType, out var component))
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        cameraShade = behaviour;
                    }
                }
            }
            if (cameraShade != null)
            {
                // Camera shading is enabled only at High.
                switch (level)
                {
                    case GraphicLevel.Low:
                        cameraShade.enabled = false;
                        break;
                    case GraphicLevel.Medium:
                        cameraShade.enabled = false;
                        break;
                    case GraphicLevel.High:
                        cameraShade.enabled = true;
                        break;
                }
            }
        }

        private static void SetLights(GraphicLevel level)
        {
            var lightRoot = GameObject.Find("SceneRoot/氛围灯片");
            if (lightRoot != null)
            {
                var lights = new List<Light>();
                // Passing true includes inactive children; the lights are searched afresh on each
                // call and are turned off only at Low.
                lightRoot.GetComponentsInChildren(true, lights);
                switch (level)
                {
                    case GraphicLevel.Low:
                        lights.ForEach((x) => x.enabled = false);
                        break;
                    case GraphicLevel.Medium:
                        lights.ForEach((x) => x.enabled = true);
                        break;
                    case GraphicLevel.High:
                        lights.ForEach((x) => x.enabled = true);
                        break;
                }
            }
        }

        private static GameObject _firework;

        private static void SetFirework(GraphicLevel level)
        {
            if (_firework == null)
            {
                // The fireworks are hidden only at Low.
                _firework = GameObject.Find("3D舞台/场景舞台/烟花");
            }
            if (_firework != null)
            {
                switch (level)
                {
                    case GraphicLevel.Low:
                        _firework.SetActive(false);
                        break;
                    case GraphicLevel.Medium:
                        _firework.SetActive(true);
                        break;
                    case GraphicLevel.High:
                        _firework.SetActive(true);
                        break;
                }
            }
        }

        private static void InvokeAppendAction(GraphicLevel level)
        {
            // Only the callbacks registered for the current level run; nothing undoes what another
            // level's callbacks changed.
            switch (level)
            {
                case GraphicLevel.Low:
                    _lowActionAppend?.Invoke();
                    break;
                case GraphicLevel.Medium:
                    _mediumActionAppend?.Invoke();
                    break;
                case GraphicLevel.High:
                    _highActionAppend?.Invoke();
                    break;
            }
        }

        #region 读取写入配置

        private static bool ReadSetting(out GraphicLevel level)
        {
            // The out value is Low whenever false is returned, and callers use it only when true
            // comes back.
            level = GraphicLevel.Low;
            if (PlayerPrefs.HasKey(PlayerPrefKey))
            {
                int value = PlayerPrefs.GetInt(PlayerPrefKey);
                // A stored int that is not an enum value counts as no setting, and the
                // recommendation is used instead.
                if (Enum.IsDefined(typeof(GraphicLevel), value))
                {
                    level = (GraphicLevel)value;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private static void WriteSetting(GraphicLevel level)
        {
            // PlayerPrefs writes the value to disk when the application quits or when Save is
            // called.
            PlayerPrefs.SetInt(PlayerPrefKey, (int)level);
        }

        #endregion

        #region 获取推荐特效等级

        private static GraphicLevel GetRecommendLevel()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return GraphicLevel.Low;
            }

            // For example, a GPU quality level of 1 gives Low, 2 gives Medium, and 3 or higher
            // gives High.
            int level = (int)PerformanceTool.GPUQualityLevel;
            if (level < 2)
            {
                return GraphicLevel.Low;
            }
            else if (level == 2)
            {
                return GraphicLevel.Medium;
            }
            else
            {
                return GraphicLevel.High;
            }
        }

        #endregion
    }
}
