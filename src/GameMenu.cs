/*
 * Runs a four-state cycle of menu, fade-in, play and fade-out, and draws the HUD with IMGUI. The
 * owner calls Tick each frame with key states and gets back whether play is live. Reveal eases 0→1
 * over 0.95 s and 1→0 over 0.65 s. Pixel-font captions are built in Awake and destroyed in
 * OnDestroy. The owner also sets stamina, showMeter, won and victoryTime; LateUpdate eases the
 * meter, and OnGUI draws it or the win caption only while playing.
 */
using UnityEngine;

public sealed class GameMenu : MonoBehaviour {
	
	public const float HoldTime = 1.25f;
	public enum Mode { Menu, Opening, Playing, Closing }
	public Mode State {get;private set;}
	public float Reveal {get;private set;}
	float elapsed,held;Texture2D startText,meterText,winText;
	public bool won;public float victoryTime;public Texture2D Caption {get {return startText;}}
	public float stamina=100;float displayed=100;public bool showMeter;
	/// <summary>
	/// Forces the fade-out from any state and clears win and meter flags.
	/// </summary>
	public void CloseRound() {won=false;victoryTime=0;showMeter=false;State=Mode.Closing;elapsed=held=0;}
	void Awake() { winText = Label("YOUR WIN");meterText=Label("STAMINA");startText=Label("PRESS SPACE"); }
	void OnDestroy() {Destroy(winText);Destroy(meterText);Destroy(startText);}
	public bool Tick(float dt,bool space,bool escape) {
		switch(State) {
		case Mode.Menu:
			if(space){State=Mode.Opening;elapsed=0;} break;
		case Mode.Opening:
			elapsed+=dt;Reveal=Mathf.SmoothStep(0,1,elapsed/0.95f);if(elapsed>=0.95f)State=Mode.Playing;break;
		case Mode.Playing:
			// Escape must be held unbroken for 1.25 s; any frame without it resets the count.
			held=escape?held+dt:0;if(held>=HoldTime){State=Mode.Closing;elapsed=held=0;}break;
		case Mode.Closing:
			elapsed+=dt;Reveal=Mathf.SmoothStep(1,0,elapsed/0.65f);if(elapsed>=0.65f)State=Mode.Menu;break;
		}
		return State==Mode.Playing;
	}
	/// <summary>
	/// Each glyph takes 5 columns plus a 2-column gap, with the last gap trimmed, so "PRESS SPACE"
	/// is 75 px wide. Every character must appear in letters. Rows are flipped because bit 0 is the
	/// top row, and the texture is made non-readable after upload.
	/// </summary>
	static Texture2D Label(string line) {
		// 5x7 uppercase font. Each byte is one column, left to right; bit 0 is the top pixel.
		byte[,] glyphs={{0,0,0,0,0},{0x7F,0x09,0x09,0x09,0x06},{0x7F,0x09,0x19,0x29,0x46},{0x7F,0x49,0x49,0x49,0x41},{0x26,0x49,0x49,0x49,0x32},{0x7F,0x08,0x08,0x08,0x7F},{0x7E,0x09,0x09,0x09,0x7E},{0x3E,0x41,0x41,0x41,0x22},{0x3E,0x41,0x41,0x41,0x3E},{0x7F,0x40,0x40,0x40,0x40},{0x7F,0x41,0x41,0x22,0x1C},{0x01,0x01,0x7F,0x01,0x01},{0x63,0x14,0x08,0x14,0x63},{0x41,0x41,0x7F,0x41,0x41},{0x7F,0x02,0x04,0x08,0x7F},{0x7F,0x08,0x14,0x22,0x41},{0x3F,0x40,0x38,0x40,0x3F},{0x7F,0x02,0x0C,0x02,0x7F},{0x03,0x04,0x78,0x04,0x03},{0x3F,0x40,0x40,0x40,0x3F},{0x38,0x54,0x54,0x54,0x18},{0x38,0x44,0x44,0x44,0x28},{0x7F,0x08,0x04,0x04,0x78},{0x7C,0x08,0x04,0x04,0x08}};
		var letters=" PRESHACOLDTXINKWMYU";var image=new Texture2D(line.Length*7-2,7,TextureFormat.RGBA32,false);
		image.filterMode=FilterMode.Point;image.wrapMode=TextureWrapMode.Clamp;
		for(int x=0;x<image.width;x++) for(int y=0;y<7;y++) { int cx=x%7; bool on=cx<5&&(glyphs[letters.IndexOf(line[x/7]),cx]&(1<<y))!=0; image.SetPixel(x,6-y,on?Color.white:Color.clear); } image.Apply(false,true);return image;
	}
	/// <summary>
	/// Unscaled time moves the meter 245 units/s, so a full sweep takes about 0.41 s. While the
	/// meter is hidden the value snaps to its target.
	/// </summary>
	void LateUpdate() {float target=Mathf.Clamp(stamina,0,100);displayed=showMeter?Mathf.MoveTowards(displayed,target,Time.unscaledDeltaTime*245):target;}
	void Meter() {
		// The unit d is the shorter screen side /320, rounded and at least 1, so 1080 gives 3.
		float scale=Mathf.Min(Screen.width,Screen.height),d=Mathf.Max(1,Mathf.Round(scale/320)),x=Mathf.Round(Screen.width*0.5f-43*d),top=Mathf.Round((Screen.height-scale)*0.5f+14*d);
		GUI.color=new Color(0,0,0,0.82f);GUI.DrawTexture(new Rect(x-3*d,top-3*d,92*d,13*d),Texture2D.whiteTexture);
		GUI.color=Color.white;GUI.DrawTexture(new Rect(x,top,47*d,7*d),meterText);
		x+=52*d;GUI.DrawTexture(new Rect(x,top,34*d,7*d),Texture2D.whiteTexture);
		GUI.color=new Color(0.16f,0.16f,0.16f,1);GUI.DrawTexture(new Rect(x+d,top+d,32*d,5*d),Texture2D.whiteTexture);
		GUI.color=Color.white;float fill=Mathf.Round(32*d*displayed/100);if(fill>0)GUI.DrawTexture(new Rect(x+d,top+d,fill,5*d),Texture2D.whiteTexture);
	}
	void OnGUI() {
		if(Event.current.type!=EventType.Repaint) return;
		if(State!=Mode.Playing) return;
		if(!won) {if(showMeter)Meter();return;}
		if(victoryTime>=3) return;
		// Here the scale is the shorter side /128, so 1080 gives 8. A black copy offset by one
		// unit forms the shadow.
		float scale=Mathf.Min(Screen.width,Screen.height),d=Mathf.Max(1,Mathf.Round(scale/128f)),w=winText.width*d,h=7*d,x=Mathf.Round((Screen.width-w)/2),y=Mathf.Round((Screen.height-h)/2);
		GUI.color=Color.black;GUI.DrawTexture(new Rect(x+d,y+d,w,h),winText);GUI.color=Color.white;GUI.DrawTexture(new Rect(x,y,w,h),winText);
	}
}
