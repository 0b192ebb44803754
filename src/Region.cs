/*
 * Keeps the player's region as an ERegion name under one PlayerPrefs key and maps it to per-region
 * link strings. On Awake the component becomes the static instance and tries to overwrite the
 * saved value with the Android device's country code. DetermineRegion then folds CA into US and
 * raises regionDetermined. S_Region parses the saved text on every read, so a code that is not an
 * ERegion name, or no saved value at all, reads as Unknown and logs an error. The link arrays are
 * indexed by that enum value, so their order follows ERegion.
 */
using UnityEngine;

/// <summary>
/// This class is for brand-specific content and features.
/// </summary>
public class Region : MonoBehaviour
{
    /// <summary>
    /// Count is last and has no link entry; the arrays hold one entry for each value from Unknown
    /// to PE, 32 in all. A new region therefore goes before Count and needs an entry at the same
    /// position in both arrays.
    /// </summary>
    public enum ERegion { Unknown, US, CA, AU, GB, BE, NZ, ES, MX, HK, CN, TW, TH, JP, BR, FR, DE, NL, IT, RU, CH, SG, MO, AR, BO, CL, CO, PA, PR, UY, VE, PE, Count }

    [SerializeField]
    private ERegion m_editorRegion;
    /// <summary>
    /// Key shared by the S_Region setter and getter, GetAndroidRegion and DetermineRegion; the last
    /// two write raw strings under it, which S_Region must still be able to parse.
    /// </summary>
    private const string PPID_Region = "Region";
    /// <summary>
    /// Default returned when nothing is saved; it is not an ERegion name, so parsing fails and the
    /// getter can tell a missing value from an unrecognised one.
    /// </summary>
    private const string REGION_ERROR_STRING = "Not set!";

    /// <summary>
    /// Static flag that DetermineRegion sets once the saved region has been checked and remapped.
    /// </summary>
    public static bool regionDetermined =  false;
    
    /// <summary>
    /// Indexed by (int)S_Region, one entry per ERegion value in enum order; the trailing comments
    /// name the region of each slot.
    /// </summary>
    private readonly string[] ViewTrailerStrings = {
                "https://youtu.be/NhWg7AQLI_8",     // Unknown
                "https://youtu.be/NhWg7AQLI_8",     // US
                "https://youtu.be/NhWg7AQLI_8",     // Canada
                "https://www.youtube.com/watch?v=CPAPzOB2Lbg",     // Australia
                "https://youtu.be/NhWg7AQLI_8",     // UK
                "https://youtu.be/NhWg7AQLI_8",     // Belgium
                "https://youtu.be/NhWg7AQLI_8",     // New Zealand
                "https://youtu.be/NhWg7AQLI_8",     // Spain
                "https://youtu.be/NhWg7AQLI_8",     // Mexico
                "https://youtu.be/NhWg7AQLI_8",     // Hong Kong
                "https://youtu.be/NhWg7AQLI_8",    // China
                "https://youtu.be/NhWg7AQLI_8",     // Taiwan
                "https://youtu.be/NhWg7AQLI_8",   // Thailand
                "https://youtu.be/NhWg7AQLI_8",     // Japan
                "https://youtu.be/NhWg7AQLI_8",     // Brazil
                "https://youtu.be/NhWg7AQLI_8",     // France
                "https://youtu.be/NhWg7AQLI_8",     // Germany
                "https://youtu.be/NhWg7AQLI_8",     // Netherlands
                "https://youtu.be/NhWg7AQLI_8",     // Italy
                "https://youtu.be/NhWg7AQLI_8",     // Russia
                "https://youtu.be/NhWg7AQLI_8",     // Switzerland
                "https://youtu.be/NhWg7AQLI_8",     // Singapore
                "https://youtu.be/NhWg7AQLI_8",     // Macau
                "https://youtu.be/NhWg7AQLI_8",     // Argentina
                "https://youtu.be/NhWg7AQLI_8",     // Bolivia
                "https://youtu.be/NhWg7AQLI_8",     // Chile
                "https://youtu.be/NhWg7AQLI_8",     // Colombia
                "https://youtu.be/NhWg7AQLI_8",     // Panama
                "https://youtu.be/NhWg7AQLI_8",     // Puerto Rico
                "https://youtu.be/NhWg7AQLI_8",     // Uruguay
                "https://youtu.be/NhWg7AQLI_8",     // Venezuela
                "https://youtu.be/NhWg7AQLI_8"     // Peru

	};

    // One entry a region, in ERegion's order; Canada and Switzerland have the main site.
    private readonly string[] VisitWebsiteStrings = {"http://movie-site.example",
                "http://movie-site.example",
                "http://movie-site.example",
                "http://www.movie-site-au.example",
                "https://www.studio-uk.example/movies/feature",
                "https://www.facebook.com/MovieSiteBE/?fref=ts",
                "http://www.movie-site-nz.example",
                "http://studio-sites.example/feature/es/",
                "http://studio-sites.example/feature/es/",
                "http://www.movie-site-asia.example",
                "http://www.movie-site-asia.example",
                "http://www.movie-site-asia.example",
                "http://studio-sites.example/feature/th/",
                "http://www.movie-site-jp.example",
                "http://www.movie-site-br.example",
                "https://feature.studio-fr.example",
                "http://www.movie-site-de.example",
                "http://www.movie-site-nl.example",
                "http://www.studio-it.example/speciali/feature/",
                "http://www.movie-site-ru.example",
                "http://movie-site.example",
                "http://www.movie-site-asia.example",
                "http://www.movie-site-asia.example",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/",
                "http://www.movie-site-latam.example/"};

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken Region.
    /// </summary>
    public static Region instance { get; private set; }

    #region Accessors

    public static ERegion S_Region
    {
        // Stores the enum name, e.g. ERegion.GB as "GB", which the getter parses back.
        set { PlayerPrefs.SetString(PPID_Region, value.ToString()); }

        get
        {
            string regionName = PlayerPrefs.GetString(PPID_Region, REGION_ERROR_STRING);
            // This Enum.Parse overload matches names case-sensitively, so a saved "gb" or an empty
            // string throws, lands in the catch and returns Unknown.
            try
            {
                return (ERegion)System.Enum.Parse(typeof(ERegion), regionName);
            }
            catch
            {
                if (regionName == REGION_ERROR_STRING)
                {
                    Debug.LogError("Region has requested but not set!");
                }
                else
                {
                    Debug.LogError("Unkown region: [" + regionName + "]");
                }
                return ERegion.Unknown;
            }  
        }
    }
    public string viewTrailerString
    {
        // Reads S_Region, and so PlayerPrefs, on every access; Unknown maps to slot 0.
        get { return ViewTrailerStrings[(int)S_Region]; }
    }
    public string visitWebsiteString
    {
        get { return VisitWebsiteStrings[(int)S_Region]; }
    }
    #endregion Accessors

    #region IMPLEMENTATION

    private void Awake()
    {
        Debug.Log("regiondetectionstarted"); 
        // Assigned before region detection, so the instance exists even if the Android call
        // throws.
        instance = this;
        // Without the Android bridge (iOS, the editor) the region saved before stands.
        try { GetAndroidRegion(); } catch (System.Exception) { }
        // Runs after the Android lookup, so a CA code just read from the device is remapped too.
        DetermineRegion();
    }

    //This method retrieves the Android device Locale code ISO 3166-1, then we determine the country it corresponds to.
    private void GetAndroidRegion()
    {
        // Calls java.util.Locale.getDefault().getCountry() through the Java bridge; an upper-case
        // two-letter code such as "GB" matches an ERegion name directly, and it is saved without
        // validation.
        AndroidJavaClass locClass = new AndroidJavaClass("java.util.Locale");
        AndroidJavaObject defloc = locClass.CallStatic<AndroidJavaObject>("getDefault");
        string mycurrentCountry = defloc.Call<string>("getCountry");
        PlayerPrefs.SetString(PPID_Region, mycurrentCountry);
    }

    /// <summary>Canada is treated as the US region.</summary>
    private void DetermineRegion()
    {
        // The comparison goes through S_Region, so a value that fails to parse is logged here as
        // an error and left as saved.
        if (S_Region == ERegion.CA)
        {
            PlayerPrefs.SetString(PPID_Region, "US");
            Debug.Log("Region is US or Canada");
        }
       
        // S_Region is read again, so after a CA remap this logs US.
        Debug.Log("Region code is " + S_Region);
        regionDetermined = true;

    }
   

    private void SetLanguage()
    {
        // Regions are grouped by shared case labels. Every group ends in break with no other
        // statement, and Unknown, CA, SG and MO have no case, so they pass straight through the
        // switch.
        switch (S_Region)
        {
            case ERegion.US: //United States
            case ERegion.AU: //Australia
            case ERegion.GB: //Great Britain
            case ERegion.NZ: //New Zealand
            case ERegion.DE: //Germany
            case ERegion.FR: // France
            case ERegion.CH: // Switzerland
                break;

            case ERegion.ES: // Spain - Spanish
                break;

            case ERegion.MX: //Mexico
                break;

            case ERegion.HK: // Hong Kong
                break;

            case ERegion.CN: // China
                break;

            case ERegion.TW: // Taiwan - Chinese
                break;

            case ERegion.TH: // Thailand
                break;

            case ERegion.JP: // Japan
                break;

            case ERegion.BE: // Belgium & Luxembourg
            case ERegion.NL: // Netherlands
                break;

            case ERegion.IT: // Italy
                break;

            case ERegion.RU: // Russia
                break;

            case ERegion.BR: // Brazil
            case ERegion.AR: // Argentina
            case ERegion.BO: // Bolivia
            case ERegion.CL: // Chile
            case ERegion.CO: // Columbia
            case ERegion.PA: // Panama
            case ERegion.PR: // Puerto Rico
            case ERegion.UY: // Uruguay
            case ERegion.VE: // Venezuela
            case ERegion.PE: // Peru
                break;
        }
    }

    #endregion IMPLEMENTATION
}
