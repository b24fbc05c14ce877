/*
 * Gathers string key names as constants, so code reading and writing the same entry shares one
 * spelling.
 */
namespace Evrivo
{
   /// <summary>
   /// These are const, so their values are copied into compiled callers, which must be rebuilt when
   /// a value changes.
   /// </summary>
   public static class RV
   {
      /// <summary>
      /// All values below are distinct, so no two constants name the same entry.
      /// </summary>
      public const string s_MASTER = "master";
      public const string s_OWNER = "owner";

      public const string a_ITEMS = "items";

      public const string b_LEFT_ARM_AVAILABLE = "leftarm";
      public const string b_RIGHT_ARM_AVAILABLE = "rightarm";

      public const string i_PHASE = "phase";
      public const string i_CURRENT_ARM = "currentarm";
      public const string i_SCORE = "score";
      public const string i_TIMER = "timer";
      public const string i_ARM_COUNT = "armcount";

      public const string i_MINIMUM_PLAYERS = "minimumplayers";

      public const string a_READY = "ready";

      public const string f_VC_ASPECT_RATIO = "vc_aspectratio";
      public const string b_VC_VIDEO_ENABLED = "vc_videoenabled";
      public const string i_VC_AUDIO_FREQUENCY = "vc_audiofrequency";
   }
}
