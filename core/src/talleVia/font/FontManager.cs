/*
 * Font manager that reports no font families and answers every default-font request with one
 * shared font, Source Sans Pro at size 14. The font is created lazily on first request.
 */
using System;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.talleVia.font {
  internal class FontManager : otFontManager {
    /// <summary>
    /// Built once and returned as the same instance to every getter, so changing it through one
    /// caller changes it for all.
    /// </summary>
    private static readonly Lazy<otFont> _stubFont = new Lazy<otFont>(() => {
      var font = new otFont();
      font.SetFace("Source Sans Pro");
      font.SetSize(14);
      return font;
    });

    /// <summary>
    /// Reports zero families; GetFontFamilyAtIndex returns null for any index.
    /// </summary>
    public override int GetNumberFontFamilies() {
      return 0;
    }

    public override string GetFontFamilyAtIndex(int index) {
      return null;
    }

    public override otFont GetDefaultTextEngineFont() {
      return _stubFont.Value;
    }

    // Default instance, but we don't support real fonts yet
    public override otFont GetDefaultFont() {
      return _stubFont.Value;
    }

    public override otFont GetDefaultButtonFont() {
      return _stubFont.Value;
    }

    public override otFont GetDefaultGreekFont() {
      return _stubFont.Value;
    }

    public override otFont GetDefaultSmallFont() {
      return _stubFont.Value;
    }

    public override otFont GetGridTitleFont() {
      return _stubFont.Value;
    }

    public override otFont GetSmallTitleFont() {
      return _stubFont.Value;
    }

    public override otFont GetTitleFont() {
      return _stubFont.Value;
    }
  }
}
