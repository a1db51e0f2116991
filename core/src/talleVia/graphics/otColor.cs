/*
 * Holds a color as integer red, green, blue and alpha components, plus an optional name, a
 * caller-set identifier and a colorId that selects one of the predefined COLOR_ constants. The
 * constructors, SetRGB and the HSV and HSL setters write the components. The getters compute hue,
 * saturation, value, lightness and chroma from those components each time they are called. GetName
 * fills a missing name lazily from a localized key chosen by colorId and keeps it. Colors persist
 * either as JSON text through AsString and SetFromString or as tagged binary entries through
 * SaveSettings and RestoreSettings, and each reader takes back what its writer produces.
 */
using core.melreTor;
using core.talleVia.device;
using core.talleVia.file;
using core.talleVia.types;
using core.talleVia.json;
using core.talleVia.prideDexs;

namespace core.talleVia.graphics {
	/**
	 *	@class otColor
	 * 
	 *	@brief A general color class for use when handling colors.
	 */
    class otColor : otObject, IColor {

		/// <summary>
		/// Byte view of the alpha component. The getter casts the int field, so a value outside
		/// 0-255 keeps only its low 8 bits. The setter passes the value through the base
		/// SetProperty under the name "A".
		/// </summary>
		public byte A
		{
			get { return ((byte) this.GetAlpha()); }
			set { this.SetProperty<int>(ref alpha, value, "A"); }
		}

		/// <summary>
		/// Same pattern as A for the red component, reading through the virtual GetR so a subclass
		/// override is honoured.
		/// </summary>
		public byte R
		{
			get { return ((byte) this.GetR()); }
			set { this.SetProperty<int>(ref r, value, "R"); }
		}

		public byte G
		{
			get { return ((byte) this.GetG()); }
			set { this.SetProperty<int>(ref g, value, "G"); }
		}

		public byte B
		{
			get { return ((byte)this.GetB()); }
			set { this.SetProperty<int>(ref b, value, "B"); }
		}

        //--------------------- MEMBERS ------------------------------
        private int                         r;
        /// <summary>
        /// Components are plain ints and nothing in this class clamps them. The 0-255 range is
        /// assumed by the /255.0 math and by the byte casts on output.
        /// </summary>
        private int                         g;
        private int                         b;
        /// <summary>
        /// Alpha defaults to 255 in every constructor except the two that take it. The
        /// three-argument SetRGB also resets it to 255.
        /// </summary>
        private int                         alpha;
        /// <summary>
        /// Null means no name. GetName then fills it from colorId and keeps the result.
        /// </summary>
        private otMutableString             user_name;
        /// <summary>
        /// Caller-assigned number that is only stored, copied and serialized here. Equals does not
        /// compare it.
        /// </summary>
        private int                         identifier;
        /// <summary>
        /// -1 means no predefined color. A value matching a COLOR_ constant picks the localized
        /// name in GetName.
        /// </summary>
        private int                         colorId;

        /// <summary>
        /// Predefined color ids 1 through 49. In this class only GetName reads them, to choose a
        /// localization key, and no RGB values are attached to them.
        /// </summary>
        internal const int COLOR_black          = 1;
        internal const int COLOR_white          = 2;
        internal const int COLOR_red            = 3;
        internal const int COLOR_darkRed        = 4;
        internal const int COLOR_green          = 5;
        internal const int COLOR_brown          = 6;
        internal const int COLOR_purple         = 7;
        internal const int COLOR_darkGreen      = 8;
        internal const int COLOR_lightGreen     = 9;
        internal const int COLOR_mediumGreen    = 10;
        internal const int COLOR_mediumGray     = 11;
        internal const int COLOR_darkGray       = 12;
        internal const int COLOR_orange         = 13;
        internal const int COLOR_blue           = 14;
        internal const int COLOR_lightBlue      = 15;
        internal const int COLOR_appleblue      = 16;
        internal const int COLOR_lightGray      = 17;
        internal const int COLOR_magenta        = 18;
        internal const int COLOR_royalblue      = 19;
        internal const int COLOR_skyblue        = 20;
        internal const int COLOR_teal           = 21;
        internal const int COLOR_turquoise      = 22;
        internal const int COLOR_olive          = 23;
        internal const int COLOR_wheat          = 24;
        internal const int COLOR_sandybrown     = 25;
        internal const int COLOR_yellow         = 26;
        internal const int COLOR_gold           = 27;
        internal const int COLOR_lightTan       = 28;
        internal const int COLOR_sepia          = 29;
        internal const int COLOR_beige          = 30;
        internal const int COLOR_azure          = 31;
        internal const int COLOR_antiquewhite   = 32;
        internal const int COLOR_ivory          = 33;
        internal const int COLOR_mistyrose      = 34;
        internal const int COLOR_chartreuse     = 35;
        internal const int COLOR_burlywood      = 36;
        internal const int COLOR_goldenrod      = 37;
        internal const int COLOR_khaki          = 38;
        internal const int COLOR_peachpuff      = 39;
        internal const int COLOR_navajowhite    = 40;
        internal const int COLOR_powderblue     = 41;
        internal const int COLOR_saddlebrown    = 42;
        internal const int COLOR_firebrick      = 43;
        internal const int COLOR_brightpink     = 44;
        internal const int COLOR_salmonpink     = 45;
        internal const int COLOR_navy           = 46;
        internal const int COLOR_lightslategray = 47;
        internal const int COLOR_chocolate      = 48;
        internal const int COLOR_tan            = 49;

        //--------------------- CONSTRUCTORS -------------------------
		
        public otColor() {
            // The default is opaque black with no name, identifier 0 and colorId -1. Clear and
            // Copy(null) produce this same state.
            r = 0;
		    g = 0;
		    b = 0;
		    user_name = null;
            identifier = 0;
            alpha = 255;
            colorId = -1;
        }

        //--------------------- PUBLIC METHODS -----------------------
        public virtual void                 Clear() {

		    // Restores the default-constructor state. Because colorId also returns to -1, GetName
		    // returns null until a new name or colorId is set.
		    if (user_name != null) user_name = null;
        
            user_name		= null;
            r = 0;
            g = 0;
            b = 0;
            identifier      = 0;
            alpha           = 255;
            colorId         = -1;
        }

        /// <summary>
        /// Mixes c into this color in place and leaves this color's alpha, name and ids unchanged.
        /// With useRelativeAlpha, each side is weighted by its share of the summed alphas. For
        /// example, alpha 255 and 85 give weights 0.75 and 0.25, so r 200 and 40 become 150 + 10 =
        /// 160. Otherwise both sides weigh 0.5. The int cast truncates each result.
        /// </summary>
        public virtual void                 BlendWithColor(otColor c, bool useRelativeAlpha) {

            if(useRelativeAlpha) {
                double          my_weight           = (double) alpha    / (double) (alpha + c.alpha);
                double          other_weight        = (double) c.alpha  / (double) (alpha + c.alpha);

                r                                   = (int) (my_weight * r + other_weight * c.r);
                g                                   = (int) (my_weight * g + other_weight * c.g);
                b                                   = (int) (my_weight * b + other_weight * c.b);
            }
            else {
                r                                   = (int) (0.5 * r + 0.5 * c.r);
                g                                   = (int) (0.5 * g + 0.5 * c.g);
                b                                   = (int) (0.5 * b + 0.5 * c.b);
            }
        }

        /// <summary>
        /// Shortcut for the RGB-only form without alpha.
        /// </summary>
        public virtual otMutableString      GetCSSStyleHexString() {
            return GetCSSStyleHexString(false);
        }

        public virtual otMutableString      GetCSSStyleHexString(bool includeAlphaChannel) {
            // Starts with '#' and appends r, g, b and optionally alpha in hex, in that order.
            // AppendIntInHex decides how the digits are formatted.
            otMutableString         my_returnString     = otMutableString.CreateMutableString("#");

            my_returnString.AppendIntInHex(r, false);
            my_returnString.AppendIntInHex(g, false);
            my_returnString.AppendIntInHex(b, false);
            if (includeAlphaChannel) my_returnString.AppendIntInHex(alpha, false);

            return                              my_returnString;
        }

        /// <summary>
        /// Named color: the name is stored directly and colorId stays -1, so GetName returns this
        /// name as it is.
        /// </summary>
        public otColor(int rr, int gg, int bb, string name, int in_id) {
            r = rr;
		    g = gg;
		    b = bb;
            user_name = otMutableString.CreateMutableString(name);
		    identifier = in_id;
            alpha = 255;
            colorId = -1;
        }

	    /// <summary>
	    /// Predefined color: no name is stored, so the first GetName call looks up a localized name
	    /// for colorId.
	    /// </summary>
	    public otColor(int rr, int gg, int bb, int colorId, int in_id) {
		    r = rr;
		    g = gg;
		    b = bb;
            this.colorId = colorId;
            user_name = null;
            identifier = in_id;
            alpha = 255;
	    }

	    public otColor(int rr, int gg, int bb) {
		    r = rr;
		    g = gg;
		    b = bb;
		    user_name = null;
            identifier = 0;
            alpha = 255;
            colorId = -1;
        }

        /// <summary>
        /// The int casts truncate the double arguments toward zero, so 127.9 becomes 127, with no
        /// rounding or clamping.
        /// </summary>
        public otColor(double rr, double gg, double bb, double alpha) {
		    r = (int) rr;
		    g = (int) gg;
		    b = (int) bb;
		    user_name = null;
            identifier = 0;
            this.alpha = (int) alpha;
            colorId = -1;
        }

		public otColor(int rr, int gg, int bb, int alpha) {
			r = rr;
			g = gg;
			b = bb;
			user_name = null;
            identifier = 0;
            this.alpha = alpha;
            colorId = -1;
        }

        /// <summary>
        /// Returns a new opaque, unnamed color whose components are the integer averages of the two
        /// inputs, read through the virtual getters. For example, red 255 and 0 give (255 + 0) / 2
        /// = 127. Neither input is changed.
        /// </summary>
        public static otColor CreateByBlendingColors(otColor c1, otColor c2) {
            otColor     my_new_color        = new otColor();
            int         my_r                = (c1.GetR() + c2.GetR()) / 2;
            int         my_g                = (c1.GetG() + c2.GetG()) / 2;
            int         my_b                = (c1.GetB() + c2.GetB()) / 2;
            my_new_color.SetRGB(my_r, my_g, my_b);
            return      my_new_color;
        }

        /// <summary>
        /// Makes this object a copy of color, including alpha, name, identifier and colorId.
        /// </summary>
        public virtual void                 Copy(otColor color) {

            // A null source resets this object to the default opaque black state instead of
            // throwing.
            if (color == null) {
                /*
                 *  set to black if we get null!
                 */
                r               = 0;
                g               = 0;
                b               = 0;
                user_name		= null;
                identifier      = 0;
                alpha           = 255;
                colorId         = -1;
                return;
            }

            r                   = color.r;
            g                   = color.g;
            b                   = color.b;

            alpha               = color.alpha;

	        // A null name in the source clears this object's name, so GetName resolves it from the
	        // copied colorId. A non-null name is copied character by character into this object's
	        // own string, so the two do not share it.
	        if (color.user_name != null) {
		        if (this.user_name == null) this.user_name = otMutableString.CreateMutableString();
		        this.user_name.Strcpy((string) color.user_name);
	        }
	        else this.user_name = null;
            identifier          = color.identifier;
            colorId             = color.colorId;

        }

        /// <summary>
        /// Sets alpha directly rather than going through the SetProperty path used by the A
        /// property.
        /// </summary>
        public virtual void                   SetAlpha(int alpha) {
            this.alpha          = alpha;
        }

        public virtual int GetId() {

            return              this.identifier;
        }

        public virtual void                 SetId(int id) {
            this.identifier     = id;
        }

        public virtual int                  GetColorId() {
            return              this.colorId;
        }

        public virtual void                 SetColorId(int id) {
            this.colorId       = id;
        }

        /// <summary>
        /// Returns the stored name. If the name is null and colorId equals one of the COLOR_
        /// constants, it localizes that color's key through the ILocalization service obtained from
        /// IoC and stores the result for later calls. If colorId is negative or matches no
        /// constant, it returns null.
        /// </summary>
        public virtual otMutableString      GetName() {

            if(user_name == null) {
                if (colorId >= 0) {
                    // Each branch maps one constant to its localization key. A new constant needs
                    // a matching branch here, or its name stays null.
                    if (COLOR_black == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_black"));
                    else if (COLOR_white == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_white"));
                    else if (COLOR_red == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_red"));
                    else if (COLOR_darkRed == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_dark_red"));
                    else if (COLOR_green == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_green"));
                    else if (COLOR_brown == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_brown"));
                    else if (COLOR_purple == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_purple"));
                    else if (COLOR_darkGreen == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_dark_green"));
                    else if (COLOR_lightGreen == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_light_green"));
                    else if (COLOR_mediumGreen == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_medium_green"));
                    else if (COLOR_mediumGray == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_medium_gray"));
                    else if (COLOR_darkGray == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_dark_gray"));
                    else if (COLOR_orange == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_orange"));
                    else if (COLOR_blue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_blue"));
                    else if (COLOR_lightBlue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_light_blue"));
                    else if (COLOR_appleblue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_apple_blue"));
                    else if (COLOR_lightGray == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_light_gray"));
                    else if (COLOR_magenta == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_magenta"));
                    else if (COLOR_royalblue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_royal_blue"));
                    else if (COLOR_skyblue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_sky_blue"));
                    else if (COLOR_teal == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_teal"));
                    else if (COLOR_turquoise == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_turquoise"));
                    else if (COLOR_olive == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_olive"));
                    else if (COLOR_wheat == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_wheat"));
                    else if (COLOR_sandybrown == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_sandy_brown"));
                    else if (COLOR_yellow == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_yellow"));
                    else if (COLOR_gold == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_gold"));
                    else if (COLOR_lightTan == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_light_tan"));
                    else if (COLOR_sepia == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_sepia"));
                    else if (COLOR_beige == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_beige"));
                    else if (COLOR_azure == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_azure"));
                    else if (COLOR_antiquewhite == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_antiquewhite"));
                    else if (COLOR_ivory == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_ivory"));
                    else if (COLOR_mistyrose == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_mistyrose"));
                    else if (COLOR_chartreuse == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_chartreuse"));
                    else if (COLOR_burlywood == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_burlywood"));
                    else if (COLOR_goldenrod == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_goldenrod"));
                    else if (COLOR_khaki == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_khaki"));
                    else if (COLOR_peachpuff == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_peachpuff"));
                    else if (COLOR_navajowhite == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_navajowhite"));
                    else if (COLOR_powderblue == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_powderblue"));
                    else if (COLOR_saddlebrown == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_saddlebrown"));
                    else if (COLOR_firebrick == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_firebrick"));
                    else if (COLOR_brightpink == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_bright_pink"));
                    else if (COLOR_salmonpink == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_salmon_pink"));
                    else if (COLOR_navy == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_navy"));
                    else if (COLOR_lightslategray == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_lightslategray"));
                    else if (COLOR_chocolate == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_chocolate"));
                    else if (COLOR_tan == colorId) user_name = otMutableString.CreateMutableString(IoC.Get<ILocalization>().Localize("color_tan"));
                }
            }

	        // The returned string is this object's own field, which Copy changes in place with
	        // Strcpy. Changing it therefore changes this color's name.
	        return user_name;
        }

	    /** @fn public bool equals(otColor& color)const;
	     *  @brief Description : compares r,g,b and if equal return true
	     *
	     *  This function performs an equals comparison of 2 colors and returns true if they match
	     *
	     * @param color color we are comparing this against
	     */
        public virtual bool Equals(otColor color) {
            // Compares only r, g and b and ignores alpha, name, identifier and colorId. A null
            // argument throws when its fields are read.
            if (r == color.r && g == color.g && b == color.b) return true;
            return false;
        }

	    /*
	     *	@brief	get the 32 bit rgb color for this color
	     *
	     *	Return the RGB color information for this color in the format specific to this platform - 565 etc.
	     *
	     *	@return	the RGB color formatted for this platform
	     */
	    public virtual int GetPlatformRGB() {

		    // Packs the components into one int whose layout depends on the device.
		    int	my_color = 0;
		
		    // BlackBerry and Android get ARGB with alpha in the top byte. For example, alpha 255,
		    // r 0x12, g 0x34, b 0x56 give 0xFF123456, which is negative as an int.
		    if(otDevice.Instance().IsBlackBerry() || otDevice.Instance().IsAndroid()) {
			    my_color = alpha << 24 | r << 16 | g << 8 | b;
		    } else {
			    // Other platforms get no alpha, with red in the low byte, so the same color gives
			    // 0x00563412. The byte casts keep only the low 8 bits of each component.
			    my_color = (byte) r | ((byte)g << 8) | ((byte)b << 16 );
		    }
		    return my_color;
	    }

	    /// <summary>
	    /// This three-argument form also makes the color opaque, overwriting any earlier alpha.
	    /// </summary>
	    public virtual void SetRGB(int rr, int gg, int bb) {
		    r = rr;
		    g = gg;
		    b = bb;
            alpha = 255;
        }

	    /// <summary>
	    /// Like the three-argument form, this leaves the name, identifier and colorId unchanged.
	    /// </summary>
	    public virtual void SetRGB(int rr, int gg, int bb, int alpha) {
		    r = rr;
		    g = gg;
		    b = bb;
		    this.alpha = alpha;
	    }

	    public virtual int GetR() { return r; }
	    public virtual int GetG() { return g; }
	    public virtual int GetB() { return b; }

	    public virtual int GetAlpha() { return alpha; }


        //----------------------------------------------------
        public virtual void SetRGBfromHSV(double hue, double sat, double val )
        {
        	//Set values
     		double C = val*sat;
    		// Converts a hue in degrees, with saturation and value expected in 0-1, to components
    		// scaled to 255, and leaves alpha, name and ids alone. C is the chroma, and h' divides
    		// the hue circle into six 60-degree sectors.
    		double h_prime = hue/60.0;

			//Bring h' value into the range 0-2
			double mod_h_prime = h_prime;

			// Reduces h' to h' mod 2 by repeated subtraction. A negative h' is left as it is.
			while(mod_h_prime >= 2.0)
			{
				mod_h_prime -= 2.0;
			}

			//Calculate X
			double X = mod_h_prime - 1.0;
			// Computes X = C * (1 - |h' mod 2 - 1|), the middle-sized channel within the current
			// sector.
			if(X < 0.0)
				X = -1.0 * X;
			X = C * (1 - X);

	    	//hue stuff
    		double m = val - C;
    		
    		// These defaults are used if h' lies outside the sector ranges tested below, which run
    		// from 0 up to but not including 6.
    		double temp_R = 0.0;
    		double temp_G = 0.0;
    		double temp_B = 0.0;
    		
    		//Determine the details of how to get these guys

			if( (h_prime >= 0.0) && (h_prime < 1.0) )
			{
				// Each sector puts C and X in two channels and 0 in the third.
				temp_R = C;	temp_G = X; temp_B = 0;
			}
			else if( (h_prime >= 1.0) && (h_prime < 2.0) )
			{
				temp_R = X;	temp_G = C; temp_B = 0;
			}
			else if( (h_prime >= 2.0) && (h_prime < 3.0) )
			{
				temp_R = 0;	temp_G = C; temp_B = X;
			}
			else if( (h_prime >= 3.0) && (h_prime < 4.0) )
			{
				temp_R = 0;	temp_G = X; temp_B = C;
			}
			else if( (h_prime >= 4.0) && (h_prime < 5.0) )
			{
				temp_R = X;	temp_G = 0; temp_B = C;
			}
			else if( (h_prime >= 5.0) && (h_prime < 6.0) )
			{
				temp_R = C;	temp_G = 0; temp_B = X;
			}

    		// m = val - C raises every channel so that the largest one equals val, and the product
    		// is truncated. For example, hue 90, sat 1, val 1 give C 1, h' 1.5, X 0.5 and m 0, so
    		// r = 127, g = 255, b = 0.
    		r = (int) ((temp_R + m) * 255.0);
    		g = (int) ((temp_G + m) * 255.0);
    		b = (int) ((temp_B + m) * 255.0);
    	}
    	
	    /// <summary>
	    /// Uses the same sector scheme as SetRGBfromHSV, but takes saturation and lightness in 0-1.
	    /// Chroma is (1 - |2L - 1|) * sat, written piecewise, and m = light - C / 2 centres the
	    /// channels on the lightness.
	    /// </summary>
	    public virtual void SetRGBfromHSL(double hue, double sat, double light) {

			double C = ((light <= 0.5) ? (2 * light) : (2 - 2 * light)) * sat;
			double h_prime = hue/60.0;

			//Bring h' value into the range 0-2
			double mod_h_prime = h_prime;

			while(mod_h_prime >= 2.0) {
				mod_h_prime -= 2.0;
			}

			//Calculate X
			double X = mod_h_prime - 1.0;
			if(X < 0.0)
				X = -1.0 * X;
			X = C * (1 - X);

	    	//hue stuff
    		double m = light - C / 2;
    		
    		double temp_R = 0.0;
    		double temp_G = 0.0;
    		double temp_B = 0.0;

			if((h_prime >= 0.0) && (h_prime < 1.0)){
				temp_R = C;	temp_G = X; temp_B = 0;
			}
			else if((h_prime >= 1.0) && (h_prime < 2.0)) {
				temp_R = X;	temp_G = C; temp_B = 0;
			}
			else if((h_prime >= 2.0) && (h_prime < 3.0)) {
				temp_R = 0;	temp_G = C; temp_B = X;
			}
			else if((h_prime >= 3.0) && (h_prime < 4.0)) {
				temp_R = 0;	temp_G = X; temp_B = C;
			}
			else if((h_prime >= 4.0) && (h_prime < 5.0)) {
				temp_R = X;	temp_G = 0; temp_B = C;
			}
			else if((h_prime >= 5.0) && (h_prime <= 6.0)) {
				// This last sector includes h' = 6, so hue 360 reduces to mod 0, X 0, and gives
				// the same result as hue 0.
				temp_R = C;	temp_G = 0; temp_B = X;
			}

    		// Example: hue 0, sat 1, light 0.5 give C 1, X 0 and m 0, so the result is 255, 0, 0.
    		r = (int) ((temp_R + m) * 255.0);
    		g = (int) ((temp_G + m) * 255.0);
    		b = (int) ((temp_B + m) * 255.0);
    	}
    	
	    /// <summary>
	    /// Returns the hue in degrees from the integer components, and returns 0 for any gray where
	    /// the largest and smallest components are equal. When two channels tie for the maximum,
	    /// red is tested first, then green.
	    /// </summary>
	    public virtual double GetHue() {
	    
    		//Hue, Saturation, Lightness
    		
    		double h			= 0;

    		double R			= r / 255.0;
    		double G			= g / 255.0;
    		double B			= b / 255.0;

    		int c_max			= r;
    		if(c_max < b)		c_max = b;
    		if(c_max < g)		c_max = g;

    		int c_min			= r;
    		if(c_min > g)		c_min = g;
    		if(c_min > b)		c_min = b;

    		// delta is the chroma on a 0-1 scale and the divisor in every sector formula below.
    		double delta		= (c_max - c_min) / 255.0;

    		if(delta != 0) {
	    		if(c_max == r) {
	    			
	    			// The red-maximum sector yields -1 to 1, and the loop at the end makes
	    			// negative results positive. Example: r 255, g 0, b 128 give delta 1 and h
	    			// about -0.502, so hue is about -30.1 and then 329.9.
	    			h 			= (G-B) / delta;
	    				
	    			if(h < 0)
	    				for(; h <= -6; h += 6);
	    				
	    			for(; h >= 6; h -= 6);
	    				
	    		}
	    		else if(c_max == g) {
	    			// The green and blue maxima are offset by 2 and 4 sectors, which is 120 and
	    			// 240 degrees.
	    			h 			= (B-R) / delta + 2;
	    		}
	    		else
	    			h 			= (R-G) / delta + 4;
    		}

    		double hue 			= h * 60.0;

    		// Adds 360 until the hue is no longer negative.
    		for(; hue < 0; hue = 360.0 + hue);

    		return hue;
    	}
    	
	    /// <summary>
	    /// HSV saturation is chroma divided by value. Black returns 0 instead of dividing by zero.
	    /// </summary>
	    public virtual double GetSaturationHSV() {
    		
    		double C = this.GetChroma();
    		double val	= this.GetValue();
    		
    		if(val != 0)
	    		return C / val;

    		return 0;
    	}
    	
	    /// <summary>
	    /// Example: r 255, g 128, b 128 give C 127/255 and L 383/510. L is above 0.5, so the
	    /// divisor 2 - 2L is also 127/255 and the result is 1.
	    /// </summary>
	    public virtual double GetSaturationHSL() {

		    double C	= this.GetChroma();
		    double L	= this.GetLightness();
		
		    // The divisor is 2L at or below the midpoint and 2 - 2L above it. L=0 and L=1 return 0
		    // to avoid dividing by zero.
		    if(L <= 0.5) {
			    if(L != 0)
				    return C / (2 * L);

			    return 0;
		    }

		    if(L != 1)
			    return (C / (2 - 2 * L));

		    return 0;
	    }
    	
	    /// <summary>
	    /// Value is the largest component scaled to 0-1.
	    /// </summary>
	    public virtual double GetValue() {

		    int c_max			= r;
		    if(c_max < b)		c_max = b;
		    if(c_max < g)		c_max = g;

		    return (c_max / 255.0);
	    }
    	
	    /// <summary>
	    /// Lightness is the mean of the largest and smallest components scaled to 0-1, which is why
	    /// the divisor is 2 * 255 = 510.
	    /// </summary>
	    public virtual double GetLightness() {

		    int c_min			= r;
		    if(c_min > g)		c_min = g;
		    if(c_min > b)		c_min = b;
		
		    int c_max			= r;
		    if(c_max < b)		c_max = b;
		    if(c_max < g)		c_max = g;

		    return (c_min + c_max) / 510.0;
	    }
    	
	    /// <summary>
	    /// Chroma is the spread between the largest and smallest components scaled to 0-1, and is 0
	    /// for any gray.
	    /// </summary>
	    public virtual double GetChroma() {

		    int c_min			= r;
		    if(c_min > g)		c_min = g;
		    if(c_min > b)		c_min = b;
		
		    int c_max			= r;
		    if(c_max < b)		c_max = b;
		    if(c_max < g)		c_max = g;

		    return (c_max - c_min) / 255.0;
	    }


        //----------------------------------------------------


	    /** @fn public void RestoreSettings(otCharacterStreamParser* byte_parser);
	     *	
	     *	@brief Restore the character Region settings from the data contained in the otCharacterStreamParser passed as a parameter.\n
	     */
        public virtual bool RestoreSettings(otByteParser byteParser) {

	        // Reads a series of entries written by SaveSettings, each a 16-bit tag followed by a
	        // 16-bit size. Returns true only when it reaches the end tag.
	        int		my_tag				= byteParser.NextInt16_FromArm();
	        int		my_size				= byteParser.NextInt16_FromArm();

	        // Caps the loop at 100 entries, counting the end entry, so a stream without an end tag
	        // cannot loop forever. Hitting the cap returns false, keeping whatever components were
	        // already read.
	        const int	COLOR_MAX_REPS	= 100;
	        int			my_num_reps		= 0;

	        bool		iterate			= true;
            bool        foundEndTag     = false;
	        while(iterate && my_num_reps++ < COLOR_MAX_REPS) {
		        switch(my_tag) {
		            // The plain color entry reads four bytes, discards the fourth and forces full
		            // opacity. Known tags read a fixed four bytes and do not use the size field.
		            case /*XML_PN_COLOR*/0x012d:
		                    r = byteParser.NextByteAsInt();
			                g = byteParser.NextByteAsInt();
			                b = byteParser.NextByteAsInt();
			                byteParser.NextByteAsInt();
                            alpha = 255;
			                break;

		            case /*XML_PN_COLORA*/0x012e:
                            r = byteParser.NextByteAsInt();
                            g = byteParser.NextByteAsInt();
                            b = byteParser.NextByteAsInt();
                            alpha = byteParser.NextByteAsInt();

			                break;

		            // The end entry's size was read together with its tag, so the stream is left
		            // just past that entry.
		            case /*XML_PN_COLOREND*/0x818f:
                            foundEndTag = true;
                            iterate = false;
			                break;

		            default:
		                    /*	Skip over data we cannot process	*/
		                    byteParser.SkipByte(my_size);
                            break;
		        }

		        /*
		         *	Recuperate the tag and size for the entry we moved to
		         */
		        if (iterate) {
			        // The next header is read only while iterating, so no bytes after the end
			        // entry are consumed.
			        my_tag		= byteParser.NextInt16_FromArm();
			        my_size		= byteParser.NextInt16_FromArm();
		        }
	        }

            return foundEndTag;
        }

        /// <summary>
        /// Writes every field to a JSON object under its own key. user_name is written only when
        /// non-null, so a name already cached by GetName is included.
        /// </summary>
        public virtual otString AsString() {

            IJsonObject obj = otJsonUtility.CreateObject();

            obj.AddInt("r", r);
            obj.AddInt("g", g);
            obj.AddInt("b", b);

            obj.AddInt("alpha", alpha);

            obj.AddInt("identifier", identifier);
            obj.AddInt("colorId", colorId);

            if (user_name != null) obj.AddString("user_name", user_name.ToPlatformString());

            var result = obj.Stringify();
            obj = null;

            return result;
        }

        public virtual void SetFromString(otString str) {

            // Null input, or text that does not parse to a JSON object, leaves the color
            // unchanged.
            if (str == null) return;
            var obj = otJsonUtility.Parse(str.ToPlatformString()) as IJsonObject;
            if (obj == null) return;

            // Reads each field back by the same key AsString writes, overwriting alpha, identifier
            // and colorId as well as the components.
            r = obj.GetAsInt("r");
            g = obj.GetAsInt("g");
            b = obj.GetAsInt("b");

            alpha = obj.GetAsInt("alpha");

            identifier = obj.GetAsInt("identifier");
            colorId = obj.GetAsInt("colorId");

            // The name is always replaced with a new string built from the "user_name" value, so
            // it never shares a string with the earlier name.
            user_name = otMutableString.CreateMutableString(obj.GetAsString("user_name"));
        }

	    /** @fn public bool SaveSettings(otCharacterStreamBuilder& byte_builder);
	     *	
	     *	@brief Save this Region object settings to the buffer in character format using the otCharacterStreamBuilder passed 
	     *          in - override the base method in otSetting class.\n
	     */
    	public virtual bool SaveSettings(otByteBuilder byteBuilder) {

            /*      alpha version       */
		       byteBuilder.PutNextInt16_Arm(/*XML_PN_COLORA*/0x012e);        /* xml tag identifier */
               // Writes one alpha-carrying color entry with size 4, then an end entry with size 0,
               // which is the layout RestoreSettings expects. The method always returns true.
               byteBuilder.PutNextInt16_Arm(4);

               // The byte casts keep the low 8 bits, so components outside 0-255 do not come back
               // unchanged after a save and restore.
               byteBuilder.PutNextByte((byte) r);
               byteBuilder.PutNextByte((byte) g);
               byteBuilder.PutNextByte((byte) b);
               byteBuilder.PutNextByte((byte) alpha);

               byteBuilder.PutNextInt16_Arm(/*XML_PN_COLOREND*/0x818f);
               byteBuilder.PutNextInt16_Arm(0);

               return true;
	}
	
    }
}
