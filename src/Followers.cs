/*
 * Simulates up to eight walkers that arrive one at a time around a ground target, switch between
 * closing in, watching, scattering and circling, and animate their limbs in code. After the first
 * successful Strike they all crowd in and take turns throwing snowballs from a shared pool of ten.
 * Tick splits each frame into sub-steps of at most 0.02 s, and each sub-step runs the same order:
 * spawn, Plan for every walker (steering only), Step for every walker (motion and pose), Separate
 * (overlap fixes), then Chase while angry. SetPool must run before any Strike, because Strike and
 * Fall use each walker's stain without a null check.
 */
using System.IO;
using UnityEngine;

public sealed class Followers {
	
	enum Mode { CloseIn, Watch, Scatter, Circle }
	class Walker {
		public bool down;
		public float fall, wind, cool;
		public Transform stain;
		public Quaternion pose;
		public Transform root, head, left, right, footA, footB;
		public Vector3 pos, velocity, destination, desired;
		public float clock, phase, angle, radius, yaw, gait;
		public int cycle;
		public Mode mode;
	}
	class Snow { public Transform ball; public Vector3 from,to; public float age,duration; }
	/// <summary>
	/// Only crowd[0..active) are live. turn rotates which walker is offered the next throw first.
	/// </summary>
	readonly Snow[] snow=new Snow[10]; int defeated,hits,turn,active;
	public bool angry {get;private set;} float nextThrow;const int Count=8;
	public bool Won {get {return defeated==Count;}}
	public bool Lost {get {return hits>=5;}}
	public float frost {get;private set;}
	/// <summary>
	/// Ten balls are made here; Reset, which the constructor calls next, hides them.
	/// </summary>
	void Prepare(Ward w) { for(int j=0;j<snow.Length;j++) {snow[j]=new Snow{ball=w.Part(null,"Snow",Vector3.zero,Vector3.one*0.19f,1,2,false,PrimitiveType.Sphere).transform};} }
	public void SetPool(Transform template) { foreach(var c in crowd) {c.stain=Object.Instantiate(template);c.stain.gameObject.SetActive(false);} }
	void ClearEncounter() {
		turn=hits=defeated=0; angry=false; nextThrow=0; frost=0;
		foreach(var ball in snow) ball.ball.gameObject.SetActive(false);
		foreach(var c in crowd){c.down=false;c.wind=c.cool=0;if(c.stain)c.stain.gameObject.SetActive(false);}
	}
	/// <summary>
	/// Aims at a point 0.53 above each standing walker's feet and needs a horizontal distance of at
	/// most 2.35 and a cosine above 0.865. The score trades alignment against distance: dot 0.95 at
	/// 2 m scores 0.80, while dot 0.90 at 0.5 m scores 0.8625 and wins.
	/// </summary>
	public bool Strike(Transform eye) {
		Walker hit=null; float best=-10;
		for(int j=0;j<active;j++) {var c=crowd[j]; if(c.down) continue;
			var o=c.pos+Vector3.up*0.53f-eye.position; float lat=new Vector2(o.x,o.z).magnitude,dot=Vector3.Dot(eye.forward,o.normalized),score=dot-lat*0.075f;
			if(lat<=2.35f && dot>0.865f && score>best) {best=score;hit=c;}
		} if(hit==null) return false;
		defeated++; if(Won) foreach(var ball in snow) ball.ball.gameObject.SetActive(false);
		hit.down=true;hit.pose=hit.root.rotation;hit.fall=0;hit.stain.position=hit.pos-hit.root.forward*0.29f+Vector3.up*0.005f;hit.stain.localScale=Vector3.zero;hit.stain.gameObject.SetActive(true);
		// Only the first strike schedules the opening throw; later strikes don't delay it.
		if(!angry) {angry=true;nextThrow=time+1.05f;} return true;
	}
	void Fall(Walker w,float dt) {
		// The walker tips over in 0.58 s with an ease-in of t², then gets a small sine hop over
		// the next 0.21 s. Its stain grows between 0.37 s and 1.62 s.
		w.fall+=dt;float t=Mathf.Clamp01(w.fall/0.58f),ease=t*t,hop=Mathf.Sin(Mathf.Clamp01((w.fall-0.58f)/0.21f)*Mathf.PI);
		w.root.rotation=w.pose*Quaternion.Euler(-90*ease+5*hop,0,8*ease);w.root.position=w.pos+Vector3.up*(0.164f*ease+0.026f*hop);
		w.left.localRotation=Quaternion.Euler(-34*ease,0,26*ease);w.right.localRotation=Quaternion.Euler(-12*ease,0,-41*ease);
		float spread=Mathf.SmoothStep(0,1,Mathf.InverseLerp(0.37f,1.62f,w.fall));w.stain.localScale=new Vector3(1.28f*spread,1,1.21f*spread);
	}
	void Chase(Vector3 target,float dt) {
		// frost falls from 1 to 0 in about 0.87 s.
		if(Won||Lost) return; frost=Mathf.Max(0,frost-dt*1.15f);
		// Scanning starts at turn, and the first walker that is standing, idle, off its 4.35 s
		// cooldown and 1.52–8 m away is picked. If no walker qualifies, nextThrow stays in the
		// past and the scan repeats next sub-step.
		if(time>=nextThrow) for(int j=0;j<active;j++) {int lead=(turn+j)%active;var c=crowd[lead];float d=Vector3.Distance(c.pos,target);
			if(!c.down && c.wind<=0 && time>=c.cool && d>=1.52f && d<=8) {c.wind=0.85f;c.cool=time+4.35f;nextThrow=time+1.16f;turn=(lead+1)%active;break;}}
		for(int j=0;j<active;j++) {var c=crowd[j]; if(c.down) continue; var to=target-c.pos; float d=to.magnitude;
			// wind counts down from 0.85. The arm rises while wind goes from 0.79 to 0.31 and
			// swings while it goes from 0.31 to 0.12. The wind/0.12 factor returns the arm to rest
			// in the last 0.12 s.
			if(c.wind>0) {float old=c.wind;c.wind=Mathf.Max(0,c.wind-dt);float raise=Mathf.SmoothStep(0,1,Mathf.InverseLerp(0.79f,0.31f,c.wind)),throwPhase=Mathf.SmoothStep(0,1,Mathf.InverseLerp(0.31f,0.12f,c.wind));
				c.left.localRotation=Quaternion.Euler((raise*62-throwPhase*176)*Mathf.Clamp01(c.wind/0.12f),0,raise*28);
				// The ball is released as wind crosses 0.19, using the first hidden ball; if all
				// ten are in flight the throw launches nothing. Flight time is 0.832 s at 4 m and
				// 1.304 s at 8 m.
				if(old>0.19f && c.wind<=0.19f) foreach(var ball in snow) if(!ball.ball.gameObject.activeSelf) {ball.from=c.left.TransformPoint(new Vector3(0.04f,-0.31f,0.01f));ball.to=target+Vector3.up*1.36f;ball.duration=Mathf.Clamp(0.36f+d*0.118f,0.58f,1.32f);ball.age=0;ball.ball.position=ball.from;ball.ball.gameObject.SetActive(true);break;}
			}
		}
		foreach(var ball in snow) if(ball.ball.gameObject.activeSelf) {ball.age+=dt;float k=ball.age/ball.duration;
			// The arc height is (1.15+1.65·duration²)·k(1−k); for a 1 s flight that is 0.7 at the
			// midpoint. LerpUnclamped lets a ball carry on past its aim point.
			ball.ball.position=Vector3.LerpUnclamped(ball.from,ball.to,k)+Vector3.up*((1.15f+1.65f*ball.duration*ball.duration)*k*(1-k));
			// The hit zone is a cylinder of radius about 0.436 from ground to 1.83 above it.
			var rel=ball.ball.position-target;if(rel.y>0&&rel.y<1.83f&&rel.x*rel.x+rel.z*rel.z<0.19f){hits++;frost=1;ball.ball.gameObject.SetActive(false);}
			else if(rel.y<0||k>2.3f) ball.ball.gameObject.SetActive(false);
		}
	}
	readonly Walker[] crowd=new Walker[Count];
	public Followers(Ward w) {
		Transform prefab=w.Group("Ded Moroz",null,Vector3.zero);
		// Thirteen reads share one stream in sequence, so their order matters.
		using(var input=new BinaryReader(new MemoryStream(Resources.Load<TextAsset>("Moroz").bytes)))
			for(int j=0;j<13;j++) w.Read(input,"Part"+j,prefab,Vector3.zero);
		// Clones are made before index 0 gets its pivots, so each clone copies the unpivoted child
		// order that the raw indices below rely on.
		for(int j=Count-1;j>=0;j--) {
			Transform root=j==0?prefab:Object.Instantiate(prefab); var raw=new Transform[root.childCount];for(int i=0;i<raw.Length;i++) raw[i]=root.GetChild(i);
			crowd[j]=new Walker{root=root,footA=raw[8],footB=raw[9],
				head=Pivot(root,"Neck",new Vector3(0,0.445f,0),raw[1]),left=Pivot(root,"Shoulder A",new Vector3(0.13f,0.39f,0),raw[11],raw[2],raw[3],raw[4]),
				right=Pivot(root,"Shoulder B",new Vector3(-0.13f,0.39f,0),raw[12],raw[5],raw[6],raw[7])};
			// Scale steps through 0.92–1.092 by j%5.
			root.localScale=Vector3.one*(0.92f+0.043f*(j%5));
		}
		Prepare(w);Reset();
	}
	public void Reset() {foreach(var c in crowd) c.root.gameObject.SetActive(false);active=0;time=0;ClearEncounter();}
	/// <summary>
	/// 0° points along +z and 90° along +x.
	/// </summary>
	static Vector3 Direction(float a){ return new Vector3(Mathf.Sin(a*Mathf.Deg2Rad),0,Mathf.Cos(a*Mathf.Deg2Rad));}
	static Transform Pivot(Transform root,string name,Vector3 pos,params Transform[] parts) {
		Transform pivot=new GameObject(name).transform;pivot.SetParent(root,false);pivot.localPosition=pos;
		// The world position is kept, so turning the pivot swings the parts about the pivot point.
		foreach(var part in parts) part.SetParent(pivot,true);return pivot;
	}
	void Spawn(Vector3 target) {
		// Slot angles of j·135 land on eight distinct 45° steps (0, 135, 270, 45, …), offset by
		// −12. Radii cycle through 2.45, 2.76 and 3.07.
		int j=active++;Walker w=crowd[j];w.angle=j*135-12;w.radius=2.45f+0.31f*(j%3);
		w.pos=target+Direction(w.angle)*(j==0?5.4f:7.5f+j%4);w.yaw=w.angle+180;w.velocity=Vector3.zero;w.mode=Mode.CloseIn;w.clock=0;w.gait=0;w.cycle=0;w.phase=j;
		w.root.gameObject.SetActive(true);
	}
	void Plan(int i,Vector3 target,float dt) {
		var c=crowd[i];if(c.down)return;c.clock-=dt;Vector3 to=target-c.pos,slot=target+Direction(c.angle)*c.radius;
		// A walker starts watching within 0.4 m of its slot. The watch time varies by index and
		// cycle; for i=1, cycle 0 it is 1.7+6·0.31 = 3.56 s.
		if(c.mode==Mode.CloseIn && (slot-c.pos).sqrMagnitude<0.16f) {c.mode=Mode.Watch;c.clock=1.7f+((i*17+c.cycle*7)%11)*0.31f;}
		if(c.mode==Mode.Watch&&(c.clock<=0 || to.sqrMagnitude>49f)) {
			if(to.sqrMagnitude>49f) c.mode=Mode.CloseIn;
			else if((i+c.cycle++)%3!=1) {c.mode=Mode.Scatter;c.clock=1.42f+0.13f*(i%6);int sign=((i+c.cycle)%2==0?1:-1);c.destination=c.pos+Direction(c.angle+sign*(32+i%5*14))*(3.7f+i%4*0.72f);}
			else {c.mode=Mode.Circle;c.clock=2.3f+0.25f*(i%4);}
		}
		if(c.mode==Mode.Scatter&&(c.clock<=0||(c.destination-c.pos).sqrMagnitude<0.12f)){c.mode=Mode.Watch;c.clock=1.2f+0.19f*(i%6);c.cycle++;}
		// A watcher left more than radius+1.35 behind starts closing in as its timer nears zero.
		if(c.mode==Mode.Watch&&to.magnitude>c.radius+1.35f&&c.clock<0.38f) c.mode=Mode.CloseIn;
		if(c.mode==Mode.Circle){slot=target+Direction(c.angle+Mathf.Sin(c.clock*1.4f)*22f)*c.radius;if(c.clock<=0)c.mode=Mode.CloseIn;}
		// Anger overrides every mode on each call and pulls slots in to 1.94–2.195 m.
		if(angry) {c.mode=Mode.CloseIn;slot=target+Direction(c.angle+Mathf.Sin(time*0.6f+i)*4)*(1.94f+0.085f*(i%4));}
		Vector3 want=(c.mode==Mode.Scatter?c.destination:slot)-c.pos;float speed=c.mode==Mode.Scatter?3.55f:(to.magnitude>6f?2.55f:1.36f+0.09f*(i%5));
		if(angry) speed=3.4f+0.16f*(i%5);
		// Capping at 2.25×distance slows arrival. Watchers add no drive of their own.
		Vector3 force=c.mode==Mode.Watch?Vector3.zero:want.normalized*Mathf.Min(speed,want.magnitude*2.25f);
		// Neighbours within 1.8 m are checked. A closest approach predicted within 0.38 s under
		// 0.9 m adds a sidestep, and two distance bands add repulsion.
		for(int j=0;j<active;j++) { if(i==j||crowd[j].down) continue;
			Vector3 delta=c.pos-crowd[j].pos; if(delta.sqrMagnitude>3.24f) continue;
			Vector3 relative=force-crowd[j].velocity;float ahead=Mathf.Clamp(-Vector3.Dot(delta,relative)/(relative.sqrMagnitude+0.001f),0,0.38f),gap=(delta+relative*ahead).magnitude;
			if(ahead>0.01f && gap<0.9f && force.sqrMagnitude>0.05f) force+=Vector3.Cross(Vector3.up,delta.normalized)*(0.9f-gap)*2.35f;
			float spacing=delta.magnitude; if(spacing<1.02f&&c.mode!=Mode.Watch) force+=delta.normalized*(1.02f-spacing)*5;
			if(spacing<0.83f) force+=delta.normalized*(0.83f-spacing)*9;
			if(spacing<0.86f&&Vector3.Dot(force,delta)<0) force+=Vector3.Cross(Vector3.up,delta.normalized)*(0.86f-spacing)*2;
		}
		// The fixed point (0,0,1.28) repels walkers within 0.85 and slides them sideways when they
		// push into it.
		Vector3 gate=c.pos-new Vector3(0,0,1.28f); if(gate.sqrMagnitude<1){ force+=gate.normalized*Mathf.Max(0,0.85f-gate.magnitude)*6;if(Vector3.Dot(gate,force)<0)force+=Vector3.Cross(Vector3.up,gate.normalized)*1.2f;}
		// Within 3 m, if the walker's path would pass within 1.3 of the target in under 0.52 s
		// while its goal lies beyond the target, it is deflected sideways to walk around.
		if(to.sqrMagnitude<9 && Vector3.Dot(force,to)>0 && to.magnitude>1.25f && (to-force*Mathf.Clamp(Vector3.Dot(to,force)/(force.sqrMagnitude+0.001f),0,0.52f)).sqrMagnitude<1.69f && Vector3.Dot(want,to)>to.sqrMagnitude) force+=Vector3.Cross(Vector3.up,to.normalized)*2.3f;
		// Walkers within 1.6 m are pushed back. A winding walker stands still.
		if(to.sqrMagnitude<2.56f) force-=to.normalized*(1.6f-to.magnitude)*5; if(c.wind>0) force=Vector3.zero; c.desired=Vector3.ClampMagnitude(force,Mathf.Max(1.9f,speed));
	}
	void Step(int i,Vector3 target,float dt) {
		var c=crowd[i]; if(c.down) {Fall(c,dt);return;} var root=c.root;
		Vector3 look=(c.wind>0||c.mode==Mode.Watch||c.desired.sqrMagnitude<0.05f)?target-c.pos:c.desired;
		float want=Mathf.Atan2(look.x,look.z)*Mathf.Rad2Deg;
		c.yaw=Mathf.MoveTowardsAngle(c.yaw,want,dt*(c.mode==Mode.Scatter?350:225));
		// Speed is gated by heading: at 50° off it is half, and at 100° or more it is zero.
		float alignGate=Mathf.Clamp01(1-Mathf.Abs(Mathf.DeltaAngle(c.yaw,want))/100);
		c.velocity=Vector3.MoveTowards(c.velocity,c.desired*alignGate,dt*7.6f);
		float speed=c.velocity.magnitude;c.pos+=c.velocity*dt;Vector3 sight=target-c.pos;
		// lean goes from 0 at 1.5 m/s to 1 at 3.5 m/s. Each 2·stride of distance advances phase by
		// π.
		float lean=Mathf.InverseLerp(1.5f,3.5f,speed);float stride=Mathf.Lerp(0.14f,0.225f,lean);c.phase+=speed*dt*Mathf.PI/(2*stride);
		c.gait=Mathf.MoveTowards(c.gait,Mathf.Clamp01(speed*2f),dt*7);float walk=Mathf.Sin(c.phase)*c.gait,bob=(1-Mathf.Abs(Mathf.Cos(c.phase)))*0.02f*c.gait;
		root.SetPositionAndRotation(c.pos+Vector3.up*bob,Quaternion.Euler(6*lean,c.yaw,2*walk));
		float interest=Mathf.Clamp(Mathf.DeltaAngle(c.yaw,Mathf.Atan2(sight.x,sight.z)*Mathf.Rad2Deg),-51f,51f);
		// Pitch is atan(1/distance), for example 14° at 4 m, capped at 24°. Yaw is limited to
		// ±51°.
		var aim=Quaternion.Euler(-Mathf.Clamp(Mathf.Atan2(1f,sight.magnitude)*Mathf.Rad2Deg,0f,24f),interest,Mathf.Sin(time*1.2f+i*4)*5);
		c.head.localRotation=Quaternion.RotateTowards(c.head.localRotation,aim,dt*148);
		c.left.localRotation=Quaternion.Euler(walk*(20+lean*22),0,0);c.right.localRotation=Quaternion.Euler(-walk*(20+lean*22),0,0);
		// Each foot lifts only on its own half of the cycle.
		float lift=Mathf.Cos(c.phase)*c.gait*(0.065f+lean*0.042f);c.footA.localPosition=new Vector3(0,Mathf.Max(0,lift)-bob,walk*stride);c.footB.localPosition=new Vector3(0,Mathf.Max(0,-lift)-bob,-walk*stride);
	}
	void Separate(Vector3 target) {
		// Six relaxation passes push apart pairs closer than 0.8. When modes differ, a watcher
		// moves 15% and the mover 85%. Closing velocity along the normal is removed. Each walker
		// is then kept 1.3 m from the target, and y is taken from the root so bob survives.
		for(int r=0;r<6;r++) for(int j=0;j<active;j++) {var c=crowd[j];if(c.down) continue;
			for(int k=0;k<j;k++) {var o=crowd[k];if(o.down) continue;Vector3 delta=c.pos-o.pos;if(delta.sqrMagnitude>=0.64f) continue;
				float gap=delta.magnitude;Vector3 normal=gap>0.0001f?delta/gap:Direction(c.angle);
				float movable=c.mode==o.mode?0.5f:(c.mode==Mode.Watch?0.15f:(o.mode==Mode.Watch?0.85f:0.5f));
				Vector3 push=normal*(0.8f-gap);c.pos+=push*movable;o.pos-=push*(1-movable);
				float closing=Vector3.Dot(c.velocity-o.velocity,normal);if(closing<0){c.velocity-=normal*(closing*movable);o.velocity+=normal*(closing*(1-movable));}
			}
			Vector3 gate=c.pos-target;if(gate.sqrMagnitude<1.69f) c.pos=target+(gate.sqrMagnitude<0.0001f?Direction(c.angle):gate.normalized)*1.3f;
		} for(int j=0;j<active;j++) {var c=crowd[j];if(c.down)continue;c.root.position=c.pos+Vector3.up*c.root.position.y;}
	}
	float time;public void Tick(Vector3 target,float dt) {
		// Long frames are split, so dt 0.05 runs as 0.02, 0.02 and 0.01. One walker joins every
		// 0.72 s, so all eight are present by 5.04 s.
		target.y=0;
		while(dt>0) {
			float lap=Mathf.Min(dt,0.02f);dt-=lap;time+=lap;
			if(active<Count&&time>=active*0.72f) Spawn(target);
			for(int j=0;j<active;j++) Plan(j,target,lap);
			for(int j=0;j<active;j++) Step(j,target,lap);
			Separate(target);
			if(angry) Chase(target,lap);
		}
	}
}
