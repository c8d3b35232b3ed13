/*
 * Chooses a quality tier from the GPU name that SystemInfo reports, then applies it by setting the
 * frame rate, hiding planet effects, switching a shader keyword and, on low, halving the
 * resolution. CalculateQualitySettings records the real screen size once, before any resolution
 * change. GetScreenWidth and GetScreenHeight report that recorded size, halved on low quality when
 * it is wider than 1280. All state is static and shared by the whole game.
 */
using UnityEngine;

public static class QualityManager
{
    /// <summary>
    /// Divisor used to halve the resolution on low quality.
    /// </summary>
    private const int SCREEN_MULTIPLIER = 2;

    private static int realHeightInPixels;
    private static int realWidthInPixels;
    private static int heightInPixels;
    private static int widthInPixels;

    private static bool isScreenRealResolutionChecked;
    /// <summary>
    /// Holds HIGH_QUALITY until CalculateQualitySettings runs.
    /// </summary>
    private static int selectedQuality = 2;

    public const int LOW_QUALITY = 0;
    public const int MED_QUALITY = 1;
    public const int HIGH_QUALITY = 2;

    /// <summary>
    /// Width alone decides whether to halve. Example: a real size of 1920x1080 on low returns 540.
    /// A width of exactly 1280 is not halved, because the test is strictly greater than.
    /// </summary>
    public static int GetScreenHeight()
    {
        if ((selectedQuality == LOW_QUALITY)
            && (realWidthInPixels > 1280))
        {
            return realHeightInPixels / SCREEN_MULTIPLIER;
        }

        return realHeightInPixels;
    }

    public static int GetScreenWidth()
    {
        if ((selectedQuality == LOW_QUALITY)
            && (realWidthInPixels > 1280))
        {
            return realWidthInPixels / SCREEN_MULTIPLIER;
        }
        return realWidthInPixels;
    }

    /// <summary>
    /// The real size is recorded only on the first call, before SetLowResolution can shrink the
    /// screen, so later calls keep the original numbers.
    /// </summary>
    public static void CalculateQualitySettings()
    {
        if (!isScreenRealResolutionChecked)
        {
            CheckDataAboutRealScreenSize();
        }

        CalculateQualityLevelAdroid();
        SetQualitySettings(selectedQuality);
    }

    /// <summary>
    /// Matches lowercase substrings of the GPU name to pick a tier.
    /// </summary>
    private static void CalculateQualityLevelAdroid()
    {
        string deviceGraphicsName = SystemInfo.graphicsDeviceName.ToLower();

        if (deviceGraphicsName.Contains("adreno"))
        {
            string adrenoVersionNumber = string.Empty;

            // Joins every digit in the name. Example: "adreno (tm) 530" gives 530.
            for (int i = 0; i < deviceGraphicsName.Length; i++)
            {
                if (char.IsDigit(deviceGraphicsName[i]))
                {
                    adrenoVersionNumber += deviceGraphicsName[i];
                }
            }

            // int.Parse throws if the name held no digits.
            int adrenoNumericVersion = int.Parse(adrenoVersionNumber);

            // 320 and below, 405
            if (adrenoNumericVersion <= 320 || adrenoNumericVersion == 405)
            {
                selectedQuality = LOW_QUALITY;
            }
            // 330, 406-417, 505-510
            else if (adrenoNumericVersion == 330 || (adrenoNumericVersion > 405 &&
                adrenoNumericVersion < 418) || (adrenoNumericVersion >= 505 && adrenoNumericVersion <= 510))
            {
                selectedQuality = MED_QUALITY;
            }
            else
            {
                selectedQuality = HIGH_QUALITY;
            }
        }
        else if (deviceGraphicsName.Contains("mali"))
        {
            string maliVersionNumber = string.Empty;
            bool isMaliG = false;

            // Keeps only the first run of digits, and marks the GPU as G series if a 'g' appears
            // before that run. Example: "mali-g72" gives G series 72, and "mali-t760" gives non-G
            // 760.
            for (int i = 0; i < deviceGraphicsName.Length; i++)
            {
                if (char.IsDigit(deviceGraphicsName[i]))
                {
                    maliVersionNumber += deviceGraphicsName[i];
                }
                else if (maliVersionNumber.Length > 0)
                {
                    break;
                }
                else if (deviceGraphicsName[i] == 'g')
                {
                    isMaliG = true;
                }
            }

            int maliNumericVersion = int.Parse(maliVersionNumber);

            // On G series, above 70 is high, 51 to 70 is medium and 50 or below is low. Example:
            // G52 is medium and G71 is high.
            if (isMaliG)
            {
                if (maliNumericVersion > 70)
                {
                    selectedQuality = HIGH_QUALITY;
                }
                else if (maliNumericVersion > 50)
                {
                    selectedQuality = MED_QUALITY;
                }
                else
                {
                    selectedQuality = LOW_QUALITY;
                }
            }
            // 760, 830 and above
            else if (maliNumericVersion == 760 || maliNumericVersion >= 830)
            {
                selectedQuality = HIGH_QUALITY;
            }
            // 622-720
            else if (maliNumericVersion >= 622 && maliNumericVersion <= 720)
            {
                selectedQuality = MED_QUALITY;
            }
            else
            {
                selectedQuality = LOW_QUALITY;
            }
        }
        else if (deviceGraphicsName.Contains("nvidia"))
        {
            // Tegra parts get high, and other NVIDIA parts get medium.
            if (deviceGraphicsName.Contains("tegra"))
            {
                selectedQuality = HIGH_QUALITY;
            }
            else
            {
                selectedQuality = MED_QUALITY;
            }
        }
        else if (deviceGraphicsName.Contains("povervr"))//sgx
        {
            string versionNumber = string.Empty;

            for (int i = 0; i < deviceGraphicsName.Length; i++)
            {
                if (char.IsDigit(deviceGraphicsName[i]))
                {
                    versionNumber += deviceGraphicsName[i];
                }
            }

            int numericVersion = int.Parse(versionNumber);
        }
        else
        {
            // An unrecognised GPU falls back to low.
            selectedQuality = LOW_QUALITY;
        }
    }

    public static void SetQualitySettings(int qualitySetting)
    {
        // Any unknown value falls back to medium.
        switch (qualitySetting)
        {
            case LOW_QUALITY:
                SetLowQuality();
                break;
            case MED_QUALITY:
                SetMidQuality();
                break;
            case HIGH_QUALITY:
                SetHighQuality();
                break;
            default:
                SetMidQuality();
                break;
        }
    }

    public static int GetSelectedQuality()
    {
        return selectedQuality;
    }

    private static void CheckDataAboutRealScreenSize()
    {
        realHeightInPixels = Screen.height;
        realWidthInPixels = Screen.width;
        heightInPixels = Screen.height;
        widthInPixels = Screen.width;

        isScreenRealResolutionChecked = true;
    }

    /// <summary>
    /// Low runs at 25 fps, hides planet effects, halves the resolution and turns off the fancy
    /// shader keyword.
    /// </summary>
    private static void SetLowQuality()
    {
        Application.targetFrameRate = 25;
        TurnOffSpecialEffectsOnPlanet();
        SetLowResolution();
        DisableFancyShaders();
    }

    /// <summary>
    /// Medium keeps full resolution and the fancy shaders but hides planet effects.
    /// </summary>
    private static void SetMidQuality()
    {
        Application.targetFrameRate = 30;
        TurnOffSpecialEffectsOnPlanet();
    }

    private static void SetHighQuality()
    {
        Application.targetFrameRate = 30;
    }

    /// <summary>
    /// Sets the keywords globally, so shaders that branch on FANCY_ON or FANCY_OFF take the plain
    /// path everywhere.
    /// </summary>
    private static void DisableFancyShaders()
    {
        Shader.DisableKeyword("FANCY_ON");
        Shader.EnableKeyword("FANCY_OFF");
    }

    /// <summary>
    /// Deactivates only the first active object tagged Planet_FX. If there is none, it does
    /// nothing.
    /// </summary>
    private static void TurnOffSpecialEffectsOnPlanet()
    {
        GameObject planetFX = GameObject.FindGameObjectWithTag("Planet_FX");
        if (planetFX != null)
        {
            planetFX.SetActive(false);
        }
    }

    /// <summary>
    /// Halves the resolution only on screens wider than 1280. It also requires the current size to
    /// still equal the recorded real size, so repeat calls do not halve it again, but a console
    /// call skips that check. Example: 1920x1080 becomes 960x540 fullscreen.
    /// </summary>
    public static void SetLowResolution(bool fromConsoleCommand= false)
    {
        heightInPixels = Screen.height;
        widthInPixels = Screen.width;

        if (Screen.width > 1280)
        {
            if ((realWidthInPixels == widthInPixels
               && realHeightInPixels == heightInPixels) || fromConsoleCommand)
            {
                Screen.SetResolution(widthInPixels / SCREEN_MULTIPLIER, heightInPixels / SCREEN_MULTIPLIER, true);
            }
        }
    }
}
