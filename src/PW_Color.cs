/*
 * Holds one color in five color spaces at once (RGB, HSV, HSL, CIE XYZ and CIE Lab), each with a
 * validity flag, and converts between them lazily. Setting a component first brings that space up
 * to date, then marks every other space stale. Reading a stale space converts from whichever valid
 * space the private Compute methods reach: HSV is the hub between RGB and HSL, and XYZ feeds Lab.
 * Alpha lives only in _a and goes through no conversion. Static helpers parse and format hex
 * strings and measure color distances.
 */
using UnityEngine;
using System;
using System.Globalization;

[System.Serializable]
public class PW_Color {

	public static readonly float DEFAUTL_SAT = 0.33f;
	public static readonly float DEFAULT_BLACK = 0.2f;
	/// <summary>
	/// Static, so changing either tolerance affects every PW_Color in the program.
	/// </summary>
	public static float precisionBlack = DEFAULT_BLACK;				// black precision tolerance
	public static float precisionSaturation = DEFAUTL_SAT;			// saturation precision tolerance

	// RGB
	private float _r;
	private float _g;
	private float _b;
	private float _a = 1;
		
	// HSV
	private float _h;
	private float _s;
	private float _v;
		
	// HSL
	private float _H;
	private float _S;
	private float _L;

	// XYZ
	private float _X;
	private float _Y;
	private float _Z;
	
	//CieLab
	private float _CieL;
	private float _Ciea;
	private float _Cieb;
		
	/// <summary>
	/// Each flag says whether that space's fields currently describe the color; a getter recomputes
	/// a stale space on first read and reuses it afterwards.
	/// </summary>
	private bool hsv;
	private bool rgb;
	private bool hsl;
	private bool xyz;
	private bool cieLab;
	
	public PW_Color()
	{
		_r = 0f;
		_g = 0f;
		_b = 0f;
		_a = 1f;
		_h = 0f;
		_s = 0f;
		_v = 0f;
		_H = 0f;
		_S = 0f;
		_L = 0f;
		// Zero RGB, HSV and HSL all describe the same opaque black, so all three can be marked
		// valid at once.
		rgb = true;
		hsv = true;
		hsl = true;
		xyz = false;
		cieLab = false;
	}
	
	public PW_Color(Color32 color32)
	{
		// Bytes 0–255 map to 0–1, so a channel of 128 becomes about 0.502.
		_r = color32.r / 255f;
		_g = color32.g / 255f;
		_b = color32.b / 255f;
		_a = color32.a / 255f;

		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	/// <summary>
	/// Alpha keeps its field initializer of 1.
	/// </summary>
	public PW_Color(float r, float g, float b)
	{
		_r = r;
		_g = g;
		_b = b;
		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	public PW_Color(float r, float g, float b, float a)
	{
		_r = r;
		_g = g;
		_b = b;
		_a = a;
		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	public PW_Color(string hex)
	{
		// Parses through GetColor(string), so a string it does not recognize yields opaque black.
		Set(hex);
	}
	
	public PW_Color(PW_Color other)
	{
		rgb = other.rgb;
		// rgb values
		_r = other._r;
		_g = other._g;
		_b = other._b;
		_a = other._a;

		// hsv values
		hsv = other.hsv;
		_h = other._h;
		_s = other._s;
		_v = other._v;

		// hsl values
		hsl = other.hsl;
		_H = other._H;
		_S = other._S;
		_L = other._L;
		
		// xyz values
		xyz = other.xyz;
		_X = other._X;
		_Y = other._Y;
		_Z = other._Z;

		// Lab is not copied; it is rebuilt from the copied XYZ or RGB on first read.
		cieLab = false;
	}
		
	public float r 
	{
		get 
		{
			if(!rgb)
				ComputeRGB();
			return _r;
		}
		set 
		{
			// RGB is brought up to date before the write so that the two other channels hold the
			// current color rather than stale values.
			if(!rgb)
				ComputeRGB();
			_r = value;
			hsv = false; hsl = false;xyz=false;cieLab=false;
		}
	}

	public float g 
	{
		get 
		{
			if(!rgb)
				ComputeRGB();
			return _g;
		}
		set 
		{
			if(!rgb)
				ComputeRGB();
			_g = value;
			hsv = false; hsl = false;xyz=false;cieLab=false;
		}
	}

	public float b 
	{
		get 
		{
			if(!rgb)
				ComputeRGB();
			return _b;
		}
		set 
		{
			if(!rgb)
				ComputeRGB();
			_b = value;
			hsv = false; hsl = false;xyz=false;cieLab=false;
		}
	}

	public float a
	{
		get 
		{
			if(!rgb)
				ComputeRGB();
			return _a;
		}
		set 
		{
			if(!rgb)
				ComputeRGB();
			_a = value;
			hsv = false; hsl = false;xyz=false;cieLab=false;
		}
	}

	public float h 
	{
		get 
		{
			if(!hsv)
				ComputeHSV();
			return _h;
		}
		set
		{
			if(!hsv)
				ComputeHSV();
			// HSV is refreshed first for the same reason, so s and v keep the current color; every
			// other space then becomes stale.
			rgb = false; hsl = false;xyz=false;cieLab=false;
			_h = value;
		}
	}
	
	public float s 
	{
		get 
		{
			if(!hsv)
				ComputeHSV();				
			return _s;
		}
		set
		{
			if(!hsv)
				ComputeHSV();
			_s = value;
			rgb = false; hsl = false;xyz=false;cieLab=false;
		}
	}

	public float v 
	{
		get 
		{
			if(!hsv)
				ComputeHSV();				
			return _v;
		}
		set
		{
			if(!hsv)
				ComputeHSV();
			_v = value;
			rgb = false; hsl = false;xyz=false;cieLab=false;
		}
	}
	
	public float H 
	{
		get 
		{
			if(!hsl)
				ComputeHSL();				
			return _H;
		}
		set
		{
			if(!hsl)
				ComputeHSL();
			_H = value;
			rgb = false; hsv = false;xyz=false;cieLab=false;
		}
	}
	
	public float S 
	{
		get 
		{
			if(!hsl)
				ComputeHSL();				
			return _S;
		}
		set
		{
			if(!hsl)
				ComputeHSL();
			_S = value;
			rgb = false; hsv = false;xyz=false;cieLab=false;
		}
	}

	public float L 
	{
		get 
		{
			if(!hsl)
				ComputeHSL();				
			return _L;
		}
		set
		{
			if(!hsl)
				ComputeHSL();
			_L = value;
			rgb = false; hsv = false;xyz=false;cieLab=false;
		}
	}

	public float X 
	{
		get 
		{
			if(!xyz)
				ComputeXYZ();				
			return _X;
		}
		set
		{
			if(!xyz)
				ComputeXYZ();
			_X = value;
			rgb = false; hsv = false;hsl=false;cieLab=false;
		}
	}
	
	public float Y
	{
		get 
		{
			if(!xyz)
				ComputeXYZ();				
			return _Y;
		}
		set
		{
			if(!xyz)
				ComputeXYZ();
			_Y = value;
			rgb = false; hsv = false;hsl=false;cieLab=false;
		}
	}

	public float Z
	{
		get 
		{
			if(!xyz)
				ComputeXYZ();				
			return _Z;
		}
		set
		{
			if(!xyz)
				ComputeXYZ();
			_Z = value;
			rgb = false; hsv = false;hsl=false;cieLab=false;
		}
	}

	/// <summary>
	/// Lab has only getters, so it can only be derived, always through XYZ.
	/// </summary>
	public float CieL
	{
		get 
		{
			if(!cieLab)
				ComputeCieLab();				
			return _CieL;
		}
	}
	
	public float Ciea
	{
		get 
		{
			if(!cieLab)
				ComputeCieLab();				
			return _Ciea;
		}
	}
	
	public float Cieb
	{
		get 
		{
			if(!cieLab)
				ComputeCieLab();				
			return _Cieb;
		}
	}
	
	// Set color from HSV values
    public void SetHSV(float h, float s, float v)
	{
		// ComputeRGB reads h on a 0–1 scale (it multiplies by 6 to pick a sector), matching what
		// ComputeHSV produces.
		_h = h;
		_s = s;
		_v = v;
		rgb = false;
		hsv = true;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	// Set color from Unity Color
    public void Set(Color color)
	{
		_r = color.r;
		_g = color.g;
		_b = color.b;
		_a = color.a;
		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	public void Set(string hex)
    {
		Set (GetColor (hex)); 
	}

	public static Color GetColor(string hex)
	{
		// Accepts "#RRGGBB" (alpha 1) or "#RRGGBBAA"; any other length or a missing '#' gives
		// opaque black, and non-hex digits make byte.Parse throw. For example, "#FF8000" gives (1,
		// 0.502, 0, 1).
		if (hex != null && hex [0] == '#') {
						if (hex.Length == 7) {
								return new Color (byte.Parse (hex.Substring (1, 2), NumberStyles.HexNumber) / 255f,
						                  byte.Parse (hex.Substring (3, 2), NumberStyles.HexNumber) / 255f,
						                  byte.Parse (hex.Substring (5, 2), NumberStyles.HexNumber) / 255f);
						} else if (hex.Length == 9) {
								return new Color (byte.Parse (hex.Substring (1, 2), NumberStyles.HexNumber) / 255f,
						                  byte.Parse (hex.Substring (3, 2), NumberStyles.HexNumber) / 255f,
						                  byte.Parse (hex.Substring (5, 2), NumberStyles.HexNumber) / 255f,
						                  byte.Parse (hex.Substring (7, 2), NumberStyles.HexNumber) / 255f);
						}
				}
				return Color.black;
	}

	// Returns if colors are close (in hsv wheel).
	public bool IsClose(PW_Color color)
	{
		// All three HSV components are compared by plain absolute difference on 0–1 scales, so hue
		// does not wrap: hues 0.95 and 0.05 differ by 0.9 and are not close.
		if(Mathf.Abs(this.h - color.h) < 0.3f
		   && Mathf.Abs(this.s - color.s) < 0.2f
		   && Mathf.Abs(this.v - color.v) < 0.2f)
			return true;
		return false;
	}
		
	public void SetBlack()
	{
		// Fills RGB, HSV and HSL directly so no conversion is needed afterwards; alpha is left as
		// it was, and XYZ and Lab are recomputed on demand.
		this.rgb = true;
		this._r = 0f;
		this._g = 0f;
		this._b = 0f;
		this.hsv = true;
		this._h = 0f;
		this._s = 0f;
		this._v = 0f;
		this.hsl = true;
		this._H = 0f;
		this._S = 0f;
		this._L = 0f;
		this.xyz = false;
		this.cieLab = false;
	}
	
	public void SetWhite()
	{
		this.rgb = true;
		this._r = 1f;
		this._g = 1f;
		this._b = 1f;
		this.hsv = true;
		this._h = 0f;
		this._s = 0f;
		this._v = 1f;
		this.hsl = true;
		this._H = 0f;
		this._S = 0f;
		this._L = 1f;
		this.xyz = false;
		this.cieLab = false;
	}

	public override string ToString ()
	{
		// Only spaces whose flag is set are printed, so the text depends on which conversions have
		// already run; alpha is not included.
		return (rgb		?	"RGB("  + _r + ", " + _g + ", " + _b + ")"		:	string.Empty) 
			+  (hsv		?	"HSV("  + _h + ", " + _s + ", " + _v + ")"		:	string.Empty) 
			+  (hsl		?	"HSL("  + _H + ", " + _S + ", " + _L + ")"	    :	string.Empty) 
			+  (xyz		?	"XYZ("  + _X + ", " + _Y + ", " + _Z + ")"		:	string.Empty) 
			+  (cieLab	?	"CieLab("  + _CieL + ", " + _Ciea + ", " + _Cieb + ")"		:	string.Empty) 
			;
	}
	
	/// <summary>
	/// Each access builds a new instance, so changing the returned color never affects later reads.
	/// </summary>
	public static PW_Color red {get {return new PW_Color(1f, 0f, 0f);}}
	public static PW_Color green {get {return new PW_Color(0f, 1f, 0f);}}
	public static PW_Color white {get {return new PW_Color(1f, 1f, 1f);}}
	
	private void ComputeXYZ()
	{
		if(this.xyz)
			return;
		
		if(!this.rgb)
			ComputeRGB();
		
		// Undoes the sRGB gamma curve to get linear channels, then applies the sRGB-to-XYZ matrix
		// for a D65 white point. For white (1,1,1) each linear channel is 1, and the row sums give
		// X≈0.95047, Y≈1.0 and Z≈1.08883.
		float var_R = ( ( _r <= 0.04045f ) ? _r / 12.92f : Mathf.Pow( ( _r + 0.055f ) / 1.055f, 2.4f ) ) ;
		float var_G = ( ( _g <= 0.04045f ) ? _g / 12.92f : Mathf.Pow( ( _g + 0.055f ) / 1.055f, 2.4f ) ) ;
		float var_B = ( ( _b <= 0.04045f ) ? _b / 12.92f : Mathf.Pow( ( _b + 0.055f ) / 1.055f, 2.4f ) ) ;
		_X = var_R * 0.4124564f + var_G * 0.3575761f + var_B * 0.1804375f;
		_Y = var_R * 0.2126729f + var_G * 0.7151522f + var_B * 0.0721750f;
		_Z = var_R * 0.0193339f + var_G * 0.1191920f + var_B * 0.9503041f;
		
		xyz = true;
	}
	
	private void ComputeCieLab()
	{
		if(this.cieLab)
			return;
		
		if(!this.xyz)
			ComputeXYZ();

		// These equal the XYZ of RGB white, so white maps to Lab (100, 0, 0): each ratio is 1,
		// each f is 1, and L = 116 - 16.
		const float REFERENCE_X = 0.95047f;
		const float REFERENCE_Y = 1.00000f;
		const float REFERENCE_Z = 1.08883f;
		const float	CIE_EPSILON   = 216f / 24389f;
		const float	CIE_KAPPA     = 24389f / 27;

		float var_X = _X / REFERENCE_X;
		float var_Y = _Y / REFERENCE_Y;
		float var_Z = _Z / REFERENCE_Z;

		// At or below CIE_EPSILON (about 0.008856) the cube root is replaced by a straight line;
		// both forms give 6/29 at the threshold, so the curve stays continuous.
		float var_fX = (var_X <= CIE_EPSILON) ? ((CIE_KAPPA * var_X + 16f) / 116f) : Mathf.Pow(var_X, 1f / 3f);
		float var_fY = (var_Y <= CIE_EPSILON) ? ((CIE_KAPPA * var_Y + 16f) / 116f) : Mathf.Pow(var_Y, 1f / 3f);
		float var_fZ = (var_Z <= CIE_EPSILON) ? ((CIE_KAPPA * var_Z + 16f) / 116f) : Mathf.Pow(var_Z, 1f / 3f);

		_CieL = 116f * var_fY - 16f;
		_Ciea = 500f * (var_fX - var_fY);
		_Cieb = 200f * (var_fY - var_fZ);

		cieLab = true;
	}

	public float DistanceWith(PW_Color color)
	{
		// Each call returns at once if its Lab values are already valid, so repeated distance
		// checks convert each color only once.
		ComputeCieLab ();
		color.ComputeCieLab();
		// This is Euclidean distance in Lab, so identical colors give 0, and white to black gives
		// 100 (black has X=Y=Z=0, so L=0 and a=b=0).
		return Mathf.Sqrt((_CieL - color._CieL) * (_CieL - color._CieL) + (_Ciea - color._Ciea) * (_Ciea - color._Ciea) + (_Cieb - color._Cieb) * (_Cieb - color._Cieb));
	}

	public static float DistanceSqrt(Color color1, Color color2)
	{
		// Sums the squared differences of all four RGBA channels with no square root.
		return ((color1.r - color2.r) * (color1.r - color2.r) + (color1.g - color2.g) * (color1.g - color2.g) + (color1.b - color2.b) * (color1.b - color2.b) + (color1.a - color2.a) * (color1.a - color2.a));
	}


	private void ComputeHSV()
	{
		if(this.hsv)
			return;
	
		// When HSL is valid, converting from it keeps the hue exactly and avoids going through
		// RGB.
		if(hsl) 
		{ // if hsl is define
			_h = _H;
			float l = _L ;
			float s = _S ;
		
			// For HSL (h, 1, 0.5), l becomes 1 and s stays 1, so v = 1 and saturation = 2·1/2 = 1,
			// the same pure color in HSV.
			l *= 2;
			s *= (l <= 1) ? l : 2 - l;
		
			_v = (l + s) / 2;
			if(l + s > 0) 
			{
				_s = (2 * s / (l + s)); 
			} else _s = 0;
		} 
		else 
		{ 
			// otherwise use rgb (we have to have hsv, hsl of rgb defined)
			if(!rgb)
				ComputeRGB();
	
			// For RGB (1, 0.5, 0): max is 1, min is 0 and delta is 1, so v = 1 and s = 1. Red
			// being the max then gives h = 0.5/6 ≈ 0.083.
			float max = Mathf.Max (_r, Mathf.Max (_g, _b));
			float min = Mathf.Min (_r, Mathf.Min (_g, _b));
		    float delta = max - min;
	
			_v = max;
			if(max != 0)
				_s = delta / max;
			else
				_s = 0;
	
			// A gray (max equals min) has no hue, so h is 0 and the division by delta is skipped.
			if(_s == 0)
				_h = 0;
			else
			{
				// Each branch places the hue inside the 60-degree sector of the largest channel on
				// a 0–6 scale. Dividing by 6 maps it to 0–1, and a negative red-sector result
				// (blue above green) wraps by adding 1.
				if(_r == max)
					_h = (_g - _b) / delta;
				else if (_g == max)
					_h = 2f + (_b - _r) / delta;
				else if (_b == max)
					_h = 4f + (_r - _g) / delta;
			
				_h /= 6f;
				if(_h < 0)
					_h++;
			}
		}	
		hsv=true;
	}

	private void ComputeRGB()
	{
		if(this.rgb)
			return;
		
		// HSV is preferred; XYZ is used only when neither RGB nor HSV is valid and XYZ is, which
		// is the state the X, Y and Z setters leave.
		if(this.hsv || !this.xyz) 
		{
			if(!hsv)
				ComputeHSV();
			
			// The floor of h·6 picks one of six hue sectors, and f is the position inside it. For
			// h ≈ 0.083, s = 1 and v = 1: sector 0, f = 0.5, p = 0, q = 0.5 and t = 0.5, giving
			// RGB (1, 0.5, 0). The % 6 folds h = 1 back into sector 0.
			int mod_hi = (int) Mathf.Floor (_h * 6);
			
			float f = (_h * 6) - mod_hi;
			
			float pv = _v * (1 - _s);
			float qv = _v * (1 - f * _s);
			float tv = _v * (1 - (1 - f) * _s);
			
			switch (mod_hi % 6) 
			{
			case 0:
				_r = _v;
				_g = tv;
				_b = pv;
				break;
			case 1:
				_r = qv;
				_g = _v;
				_b = pv;
				break;
			case 2:
				_r = pv;
				_g = _v;
				_b = tv;
				break;
			case 3:
				_r = pv;
				_g = qv;
				_b = _v;
				break;
			case 4:
				_r = tv;
				_g = pv;
				_b = _v;
				break;
			case 5:
				_r = _v;
				_g = pv;
				_b = qv;
				break;
			}
		} 
		else if(this.xyz) 
		{ // convert from xyz
			// Observer = 2°, Illuminant = D65
			_r = _X *  3.2406f + _Y * -1.5372f + _Z * -0.4986f; 
			_g = _X * -0.9689f + _Y *  1.8758f + _Z *  0.0415f; 
			_b = _X *  0.0557f + _Y * -0.2040f + _Z *  1.0570f; 
			
			// Reapplies the sRGB gamma curve (exponent 1/2.4 above the linear threshold), then
			// forces each channel into 0–1, since XYZ values can map outside the RGB range.
			if ( _r > 0.0031308f ) 
			{
				_r = 1.055f * (Mathf.Pow( _r, 0.41666666f )) - 0.055f;
			} 
			else _r *= 12.92f;
			
			if ( _g > 0.0031308f ) 
			{
				_g = 1.055f * (Mathf.Pow( _g, 0.41666666f )) - 0.055f;
			} 
			else _g *= 12.92f;
			
			if ( _b > 0.0031308f ) 
			{
				_b = 1.055f * (Mathf.Pow( _b, 0.41666666f )) - 0.055f;
			} 
			else _b *= 12.92f;
			
			_r = Mathf.Clamp01(_r);
			_g = Mathf.Clamp01(_g);
			_b = Mathf.Clamp01(_b);
		}
		
		rgb = true;
	}

	private void ComputeHSL()
	{
		if(this.hsl)
			return;
		
		if(!hsv)
			ComputeHSV();
		
		_H = _h;
		// For HSV (h, 1, 1), L = 1 and S = 1 before scaling; dividing S by L = 1 and halving L
		// gives HSL (h, 1, 0.5). At L of 0 or 2 (black or white) saturation has no meaning, so it
		// is set to 0.
		_L = ( 2 - _s ) * _v;
		_S = _s * _v;
		
		if ( _L > 0 && _L < 2 )
			_S /= ( _L <= 1 ) ? _L : 2 - _L ;
		else
			_S = 0;
		
		_L /= 2;
		hsl = true;
	}
	
	public Color GetColor()
	{
		if(!this.rgb)
			ComputeRGB();
		
		// Alpha comes straight from _a, since no conversion touches it.
		return new Color(_r, _g, _b, _a);
	}
	
	public string ToHex()
	{
		if(!this.rgb)
			ComputeRGB();

		// Each channel is scaled to 0–255 and truncated by the byte cast, so 0.5 becomes 127
		// ("7F"); alpha is not written.
		return  "#" + ((byte) (r * 255)).ToString ("X2") +
			((byte) (g * 255)).ToString("X2") +
			((byte) (b * 255)).ToString ("X2");
	}

	public static string ColorToHex (Color32 color)
	{
		// Color32 channels are already bytes, so they format directly as two hex digits; alpha is
		// dropped.
		return "#" + color.r.ToString ("X2") +
				color.g.ToString ("X2") +
				color.b.ToString ("X2");
	}

	public static Color HexToColor(string hex)
	{
		// Only the six-digit form is accepted here, so "#RRGGBBAA" gives black, unlike
		// GetColor(string); the Color32 result converts to Color with each byte divided by 255.
		if(hex != null && hex[0] == '#' && hex.Length == 7)
		{
			byte r = byte.Parse(hex.Substring(1,2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(3,2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(5,2), System.Globalization.NumberStyles.HexNumber);
			return new Color32(r,g,b,255);
		}
		else
			return Color.black;
	}
}
