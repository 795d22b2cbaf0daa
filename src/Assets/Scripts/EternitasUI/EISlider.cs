/*
 * Turns raw touch events into scroll offsets for a list view that recycles its cells. EISlider and
 * SimpleSlider each keep the last two recorded events and positions, and a HitProcess call once
 * per frame turns that pair into an offset change; EISlider can also ease its X offset toward a
 * multiple of 320. PrefabTableView feeds touches into a SimpleSlider and moves ScrollRoot by the
 * resulting offset on every OnFrame. It recycles a fixed ring of cell objects from one end of the
 * field to the other as they leave it. SimpleSlider also detects taps, which the view turns into a
 * cell index, and DelayCounter2D keeps a short history of per-event movement.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

#region componenets for Ssserialize classes

/// <summary>
/// Single-axis slider: RecordEvent stores touch pairs, HitProcess applies drag steps, and repeated
/// AutoAdjustProcess calls snap CurrentOffsetX to a 320-unit grid.
/// </summary>
public class EISlider
{
	private TouchProcessEvent prevEvent;
	private Vector2 prevPos;

	private TouchProcessEvent latestEvent;
	private Vector2 latestPos;

	public float CurrentOffsetX;

	public bool IsAutoSliding;

	/// <summary>
	/// Set by SetSliding and used once by the next AutoAdjustProcess, which adds a fling taken from
	/// the counter before aligning.
	/// </summary>
	private bool inertiaFlag;

	/// <summary>
	/// Set when AutoAdjustProcess's final step lands within 10 units of a grid line, so moveProcess
	/// rounds the offset to an exact multiple of 320 right after applying that step.
	/// </summary>
	private bool forceAlignment;

	public DelayCounter counter;

	public EISlider()
	{
		this.CurrentOffsetX = 0;
		this.counter = new DelayCounter(6, 3);
		this.inertiaFlag = false;
	}

	public void SetSliding()
	{
		this.inertiaFlag = true;
	}

	public void RecordEvent(TouchProcessEvent tpe, Vector2 tp)
	{
		// The latest pair shifts into prev before the new event is stored; HitProcess and
		// moveProcess only ever compare these two.
		this.prevEvent = this.latestEvent;
		this.prevPos = this.latestPos;
		this.latestEvent = tpe;
		this.latestPos = tp;

		// A Down starts a new gesture, so the history is cleared; every other event saves the x
		// step since the previous position.
		if (tpe == TouchProcessEvent.Down) {
			counter.Reset();
		} else {
			counter.Save(tp.x - prevPos.x);
		}
	}

	public void HitProcess()
	{
		// Only a continued drag moves the offset: the previous event must be Down or Press and the
		// latest Press. A lone Down or a Down followed by Up changes nothing.
		if ((this.prevEvent != TouchProcessEvent.Down &&
				this.prevEvent != TouchProcessEvent.Press) ||
				this.latestEvent != TouchProcessEvent.Press) {
			return;
		}

		this.moveProcess();
	}

	/// <summary>
	/// Ctr_CURSOR_BUTTONなど、タッチ処理をシミュレートするときとか
	/// </summary>
	public void Move(Vector2 diff) {
		// Stages a step without touch: the latest position becomes the previous one plus diff,
		// with event None, so the next moveProcess applies exactly diff.x. Because latestEvent is
		// None, HitProcess will not move again until two more real events arrive.
		this.prevEvent = this.latestEvent;
		this.prevPos = this.latestPos;
		this.latestEvent = TouchProcessEvent.None;
		this.latestPos   = this.prevPos + diff;
	}

	/// <summary>
	/// Meant to be called repeatedly: each call moves CurrentOffsetX half-way to the nearest
	/// multiple of 320, and within 10 units it finishes the move, clears IsAutoSliding and snaps.
	/// Example: 330 gives r 10 and moves -5 to 325; the next call gives r 5, moves -5 and snaps to
	/// 320.
	/// </summary>
	public void AutoAdjustProcess() {
		this.IsAutoSliding = true;
		this.forceAlignment = false;

		if (this.inertiaFlag) {
			// Fling is the counter's MaxAbsValue times 2.5; magnitudes of 160 or more are replaced
			// by ±120. E.g. 70 gives 175, replaced by 120; 60 gives 150, which is kept.
			float velocity = counter.MaxAbsValue * 2.5f;
			if (Mathf.Abs(velocity) >= 160) {
				velocity = Mathf.Sign(velocity) * 120;
			}
			this.CurrentOffsetX += velocity;
			this.inertiaFlag = false;
		}
		
		if (this.CurrentOffsetX >= 0) {
			// r is the distance past the grid line below; under 160 the lower line is nearer and
			// the offset moves down, otherwise it moves up to the next line.
			float r = this.CurrentOffsetX % 320;
			if (r < 160) {
				if (r < 10) {
					this.Move (new Vector2 (-r, 0));
					this.IsAutoSliding = false;
					this.forceAlignment = true;
				} else {
					this.Move(new Vector2(-r/2f, 0));
				}
			} else {
				if (r > 310) {
					this.Move(new Vector2(320 - (r), 0));
					this.IsAutoSliding = false;
					this.forceAlignment = true;
				} else {
					this.Move(new Vector2((320 - (r))/2f, 0));
				}
			}
		} else {
			// C# % keeps the dividend's sign, so a negative offset gives a negative remainder and
			// adding 320 brings r into 0 to 320. E.g. -100 % 320 = -100, r = 220, so the call
			// moves +50 to -50.
			float r = 320f + (this.CurrentOffsetX % 320);
			if (r < 160) {
				if (r < 10) {
					this.Move (new Vector2 (-r, 0));
					this.IsAutoSliding = false;
					this.forceAlignment = true;
				} else {
					this.Move(new Vector2(-r/2f, 0));
				}
			} else {
				if (r > 310) {
					this.Move(new Vector2(320 - (r), 0));
					this.IsAutoSliding = false;
					this.forceAlignment = true;
				} else {
					this.Move(new Vector2((320 - (r))/2f, 0));
				}
			}
		}

		// Applies the step that Move just staged.
		this.moveProcess();
	}

	private void moveProcess()
	{
		// Adds the x step between the last two positions: the finger's movement for a drag, or the
		// requested diff after Move.
		this.CurrentOffsetX += this.latestPos.x - this.prevPos.x;
		
		if (forceAlignment) {
			this.forceAlignment = false;
			if (this.CurrentOffsetX >= 0) {
				// Rounds to the nearest multiple of 320 with integer division, which truncates
				// toward zero, hence +160 for positive and -160 for negative. E.g. -330 gives -490
				// / 320 = -1, so -320.
				this.CurrentOffsetX = (((int)this.CurrentOffsetX + 160) / 320) * 320;
			} else {
				this.CurrentOffsetX = (((int)this.CurrentOffsetX - 160) / 320) * 320;
			}
		}
	}
}
#endregion

/// <summary>
/// UIリスト画面用。ドラッグアンドドロップによってスワイプジェスチャを実現します。
/// </summary>
public class PrefabTableView : LocalMono , FrameAction {
	public GameObject Source;
	public GameObject ScrollRoot;

	public float FieldHeight;
	public float FieldWidth;

    /// <summary>
    /// Cell height measured during Init; PreferedFieldHeight subtracts it, and it stays zero if
    /// Init stops after one cell.
    /// </summary>
    private float cellHeight;

	/// <summary>
	/// Cell objects in creation order; only Init adds to it, and scrolling reuses these same
	/// objects.
	/// </summary>
	protected List<PrefabTableViewElement> elements;

	private Vector2 prevPos;
	private Vector2 currentPos;
	 
	public PrefabTableViewScrollDirection Direction;

	private SimpleSlider slider;
	/// <summary>
	/// ScrollRoot position at zero slider offset, set in Init from the field and cell size.
	/// </summary>
	private float initOffset;
	/// <summary>
	/// One cell's size along the scroll direction; zero before Init, which makes procCellsOnTapped
	/// ignore taps.
	/// </summary>
	private float unitSize;

	/// <summary>
	/// Ends of the visible run of the cell ring; OnFrame moves the cell leaving one end over to the
	/// other and updates these.
	/// </summary>
	private PrefabTableViewElement topMost;
	private PrefabTableViewElement bottomMost;

	public PrefabTableViewDataSource DataSource;

	public System.Action<int> OnCellTapped = delegate(int n) {
	};

    /// <summary>
    /// Full vertical extent of the main orthographic camera, twice orthographicSize, minus one cell
    /// height. E.g. size 5 and cellHeight 1 give 9.
    /// </summary>
    public float PreferedFieldHeight
    {
        get
        {
            var orthoHeight = Camera.main.orthographicSize;
            return (orthoHeight * 2) - this.cellHeight;
        }
    }

    public string TryHitTestAllCell(Vector3 arg, out SsSprite sprite)
    {
        //顔アイコンとロックアイコン共通
		sprite = null;
        // The first element with a non-empty result wins and later cells are not tested. With no
        // hit, sprite holds whatever the last element wrote, or null if there are no elements.
        foreach (var elem in elements)
        {
            var candidate = elem.TrySsHitTest(arg, out sprite);
            if(!String.IsNullOrEmpty(candidate))
            {
                return candidate;
            }
        }
        return String.Empty;
    }

	public void SetMouseRelease() {
		slider.ReleaseMouse ();
	}

	/// <summary>
	/// Unlike OnCreateAll, this first sets both slider offsets back to zero and then re-runs
	/// OnCreate on each cell with its current index.
	/// </summary>
	public void ResetAll() {
        this.SetSliderInitialPosition();
        if(this.elements == null)
        {
            return;
        }
		for(int i = 0; i < this.elements.Count; i++) {
			this.elements[i].OnCreate(this, this.elements[i].ElementIndex);
		}
	}

    public void SetSliderInitialPosition()
    {
        if (this.slider == null)
        {
            return;
        }
        this.slider.CurrentOffsetY = 0.0f;
        this.slider.CurrentOffsetX = 0.0f;
    }

	public void ReloadAll() {
        if(this.elements == null)
        {
            return;
        }
		for(int i = 0; i < this.elements.Count; i++) {
			// Re-fetches each cell's data by its current index through ProvideDataForCell, which
			// returns null unless a subclass overrides it.
			this.elements[i].OnCreateWithSetData(ProvideDataForCell(this.elements[i].ElementIndex));
		}
	}

    public void OnCreateAll()
    {
        if (this.elements == null)
        {
            return;
        }
        for (var i = 0; i < this.elements.Count; i++)
        {
            this.elements[i].OnCreate(this, this.elements[i].ElementIndex);
        }
    }


	public void OnFrame() {
		// Inactive views neither scroll nor consume touches.
		if (!this.gameObject.activeInHierarchy) {
			return;
		}

		// Touch input is applied first so this frame's offset is used; topMost is null until Init,
		// so nothing is positioned before that.
		this.slider.HitProcess ();

		if (this.topMost == null) {
			return;
		}

		switch (this.Direction) {
		case PrefabTableViewScrollDirection.Vertical:
			float calc = this.initOffset + this.slider.CurrentOffsetY;
			this.ScrollRoot.transform.SetLocalPositionY(calc);

			// A cell whose y sits more than half the field plus 1.5 cells above centre is moved to
			// the bottom. At most one cell moves per frame, so a very fast scroll catches up over
			// several frames.
			double h = this.PreferedFieldHeight / 2f + this.topMost.PrefabHeight*1.5;
			if (h < this.topMost.ThisGameObject.transform.localPosition.y + calc) {
				var top = this.topMost;
				this.topMost = top.NextItem;
				// The old top cell goes one cell height below the current bottom and takes the
				// next index down before becoming bottomMost.
				top.ThisGameObject.transform.SetLocalPositionY(this.bottomMost.ThisGameObject.transform.localPosition.y - top.PrefabHeight);
                top.OnRecycle(this.bottomMost.ElementIndex + 1);
				this.bottomMost = top;
			} else {
				// Mirror case: the bottom cell fell below the lower bound, so it goes one cell
				// above the top with the preceding index.
				double l = -this.PreferedFieldHeight / 2f + -this.topMost.PrefabHeight*1.5;
				if (l > this.bottomMost.ThisGameObject.transform.localPosition.y + calc) {
					var bottom = this.bottomMost;
					this.bottomMost = bottom.PrevItem;
					bottom.ThisGameObject.transform.SetLocalPositionY(this.topMost.ThisGameObject.transform.localPosition.y + bottom.PrefabHeight);
                    bottom.OnRecycle(this.topMost.ElementIndex - 1);
					this.topMost = bottom;
				}
			}
			break;
		case PrefabTableViewScrollDirection.Horizontal:
			float calcX = this.initOffset + this.slider.CurrentOffsetX;
			this.ScrollRoot.transform.SetLocalPositionX(calcX);

			// Walks the ring by NextItem from the bottomMost captured here to the captured
			// topMost; topMost and bottomMost may change during the walk but these end points do
			// not.
			var startAt = this.bottomMost;
			var endAt = this.topMost;
			var current = startAt;
			float vitalX;
			while(true) {
				vitalX = current.ThisGameObject.transform.localPosition.x + calcX;
				// A cell counts as outside once its position is more than half the field width
				// plus half a cell past an edge. Example: FieldWidth 640 and width 100 give ±370.
				if (vitalX < -((this.FieldWidth + current.PrefabWidth * 1) / 2)) {
					var po = current.ThisGameObject.transform.localPosition;
					// Placed one width beyond topMost's x, it becomes the new topMost while
					// bottomMost steps to its next item.
					po.x = this.topMost.ThisGameObject.transform.localPosition.x + current.PrefabWidth;
					current.ThisGameObject.transform.localPosition = po;

					this.bottomMost = this.bottomMost.NextItem;
                    this.topMost = current;
				} else {
					if (vitalX > (this.FieldWidth + current.PrefabWidth * 1) / 2) {
						var po = current.ThisGameObject.transform.localPosition;
						// Opposite edge: placed one width before bottomMost's x, it becomes
						// bottomMost while topMost steps back.
						po.x = this.bottomMost.ThisGameObject.transform.localPosition.x - current.PrefabWidth;
						current.ThisGameObject.transform.localPosition = po;

						this.topMost = this.topMost.PrevItem;
						this.bottomMost = current;
					}
				}
				if (current == endAt) {
					break;
				}
				current = current.NextItem;
			}
			break;
		}
	}

    public int Priority
    {
        get
        {
            return -1;
        }
    }

	protected override void OnAwake() {
		// Created before the touch handler is registered, because that handler forwards every
		// MainTouch event straight to slider.RecordEvent.
		this.slider = new SimpleSlider();
		this.elements = new List<PrefabTableViewElement> ();
		base.OnAwake();
		
		this.RegisterPointTouchProc("MainTouch", 
		                            (TouchProcessEvent tpe, int n, Vector2 pt) => 
		                               this.slider.RecordEvent(tpe, pt)
		                            );

		// Taps detected by the slider become cell indexes through procCellsOnTapped and then reach
		// OnCellTapped.
		this.slider.OnTapped = this.procCellsOnTapped;
	}

    /// <summary>
    /// Limits are applied only on each drag step, so setting one does not move an offset that is
    /// already outside it.
    /// </summary>
    public void SetMaxScrollOffsetX(int max)
    {
        this.slider.SetMaxLimitOffsetX(max);
    }

    public void SetMinScrollOffsetX(int min)
    {
        this.slider.SetMinLimitOffsetX(min);
    }

    public void SetMaxScrollOffsetY(int max)
    {
        this.slider.SetMaxLimitOffsetY(max);
    }

    public void SetMinScrollOffsetY(int min)
    {
        this.slider.SetMinLimitOffsetY(min);
    }

	/// <summary>
	/// The index comes only from tap position, field size and scroll offset; no cell object is
	/// inspected. Returns early before Init, while unitSize is zero.
	/// </summary>
	private void procCellsOnTapped(Vector2 p) {
		var localSize = (int)this.unitSize;
		if (localSize == 0) {
			return;
		}
		int n = 0;
            //非表示Cellが存在するため、タップ位置を最初に計算して補正する。
		if (this.Direction == PrefabTableViewScrollDirection.Vertical) {
            // Distance from the top of the field, shifted by scroll. The cast truncates toward
            // zero, so negative distances take one less: calc -30 with size 100 gives 0 - 1 = -1.
            var calc = (this.PreferedFieldHeight / 2) - p.y + this.slider.CurrentOffsetY;
            if (0.0f <= calc)
            {
                n = (int)((calc) / localSize);
            }
            else
            {
                n = (int)((calc) / localSize) - 1;
            }
            print (n);
		} else if (this.Direction == PrefabTableViewScrollDirection.Horizontal) {
			// Distance from the left edge minus the X offset, divided by the cell width and
			// truncated. E.g. FieldWidth 640, p.x -300, offset 0 and size 100 give 20 / 100, so 0.
			n = (int)(((this.FieldWidth /2) + p.x - this.slider.CurrentOffsetX) / localSize);
		}
		OnCellTapped (n);
	}

	/// <summary>
	/// Caps how many cells Init creates; subclasses override it to raise the default of two.
	/// </summary>
	public virtual int MaxCells {
		get {
			return 2;
		}
	}
        //Cell生成初期化
	public void Init() {
		if (this.Direction == PrefabTableViewScrollDirection.None) {
			return;
		}

		float offset = 0.0f;
		this.unitSize = 0.0f;
		var i = 0;
		LocalMonoPrefabCellBase newItem;
		while(true) {
			// Each new cell is parented to ScrollRoot and laid out back to back, downward by
			// height for Vertical or rightward by width for Horizontal, with ElementIndex equal to
			// its creation order.
			newItem = GameObjectExt.InstantiateGameObject<LocalMonoPrefabCellBase>(Source, t => {
					t.transform.parent = this.ScrollRoot.transform;
					var localPos      = t.transform.localPosition;
					localPos          = Vector3.zero;
					if (this.Direction == PrefabTableViewScrollDirection.Vertical) {
						localPos.y = -t.PrefabHeight * i;
					} else if (this.Direction == PrefabTableViewScrollDirection.Horizontal) {
						localPos.x = t.PrefabWidth * i;
					}
					t.transform.localPosition = localPos;
					t.ElementIndex = i;
			});
			newItem.ParentView  = this;
			newItem.OnCreateWithSetData(ProvideDataForCell(i));
			newItem.OnCreate(this, i);

			if (this.Direction == PrefabTableViewScrollDirection.Vertical) {
				this.unitSize = newItem.PrefabHeight;
			} else if (this.Direction == PrefabTableViewScrollDirection.Horizontal) {
				this.unitSize = newItem.PrefabWidth;
			}
			this.elements.Add(newItem);
			i++;
			offset += this.unitSize;
			// Stops at MaxCells, or once the cells cover the field plus two extra cells vertically
			// or one extra cell horizontally, leaving spare cells to recycle.
			if (i >= this.MaxCells) {
				break;
			}
            this.cellHeight = newItem.PrefabHeight;
            if (this.Direction == PrefabTableViewScrollDirection.Vertical)
            {
					if (offset > (PreferedFieldHeight) + (newItem.PrefabHeight*2)) {
						break;
					}
            }
			else if (this.Direction == PrefabTableViewScrollDirection.Horizontal)
			{
					if (offset > (this.FieldWidth*1.0f) + (newItem.PrefabWidth*1.0f)) {
						break;
					}
			}
		}
		
		// Links the cells into a circular doubly linked ring; the last cell's NextItem is the
		// first, so recycling can step past either end. A single cell links to itself.
		if (this.elements.Count > 1) {
			for(var ix = 0; ix < this.elements.Count; ix++) {
				if (ix < this.elements.Count - 1) {
					this.elements[ix].NextItem = this.elements[ix + 1];
				} else {
					this.elements[ix].NextItem = this.elements[0];
				}

				if (ix > 0) {
					this.elements[ix].PrevItem = this.elements[ix - 1];
				} else {
					this.elements[ix].PrevItem = this.elements[this.elements.Count - 1];
				}
			}
		} else {
			this.elements[0].NextItem = this.elements[0];
			this.elements[0].PrevItem = this.elements[0];
		}

		this.topMost = this.elements[0];
		this.bottomMost = this.elements[this.elements.Count - 1];
        //表示の最初位置
		if (this.Direction == PrefabTableViewScrollDirection.Vertical) {
			// Vertical: e.g. field 900 and cell 100 give 400. Horizontal: e.g. FieldWidth 640 and
			// width 100 give -270.
			this.initOffset = (PreferedFieldHeight - this.unitSize) / 2.0f;
		} else if (this.Direction == PrefabTableViewScrollDirection.Horizontal) {
			this.initOffset = (-this.FieldWidth + this.unitSize) / 2.0f;
		}
		// Positions ScrollRoot right away rather than on the next frame.
		this.OnFrame ();
	}

	/// <summary>
	/// Returns null here; subclasses supply per-index data for OnCreateWithSetData.
	/// </summary>
	public virtual object ProvideDataForCell(int i) {
		return null;
	}

	//The method that should be called from another script
	public void SetData(PrefabTableViewDataSource list) {
		this.DataSource = list;
		// Before Init there are no cells to refresh, so the data is only stored.
		if (this.topMost != null) {
			foreach(var element in this.elements) {
				element.OnRefresh(this);
			}
		}
	}
}

#region componenets for PrefabTableView classes
/// <summary>
/// Two-axis slider with tap detection and optional clamps. A gesture must begin with Down, and
/// HitProcess, once per frame, either fires OnTapped on release or applies the latest drag step.
/// </summary>
public class SimpleSlider
{
	private const int TouchRadiusThreshold = 20;
	/// <summary>
	/// Square of TouchRadiusThreshold, so distances can be compared without a square root.
	/// </summary>
	private const int TouchRadiusSquare    = 400;
	private Vector2   downPosition;
	/// <summary>
	/// True from Down while the touch stays within 20 units of downPosition; once it strays
	/// farther, the gesture can no longer count as a tap.
	/// </summary>
	private bool      touchedFlag;

	public Action<Vector2> OnTapped = delegate(Vector2 p) {};

	private TouchProcessEvent prevEvent;
	private Vector2 prevPos;

	private TouchProcessEvent latestEvent;
	private Vector2 latestPos;

	public float CurrentOffsetX;
	public float CurrentOffsetY;

	/// <summary>
	/// Each limit takes effect only after its setter has been called.
	/// </summary>
	private bool setMaxLimitOffsetX = false;
	private float maxLimitOffsetX;
	private float minLimitOffsetX;
	private bool setMinLimitOffsetX = false;

	private bool setMaxLimitOffsetY = false;
	private float maxLimitOffsetY;
	private float minLimitOffsetY;
	private bool setMinLimitOffsetY = false;


	private bool inertiaFlag;

	public DelayCounter2D counter;

	/// <summary>
	/// Inited waits for a Down, Recoreded means a new event arrived since the last HitProcess, and
	/// Hit means HitProcess has already used the latest event.
	/// </summary>
	private enum LocalState
	{
		None,
		Inited,
		Recoreded, //Down,UP,Up
		Hit,
	}

	private bool isPressed = false;

	private LocalState state;

	public SimpleSlider()
	{
		this.CurrentOffsetX = 0;
		this.counter = new DelayCounter2D(6, 3);
		inertiaFlag = false;
		this.state = LocalState.Inited;
		setMaxLimitOffsetX = false;
		setMaxLimitOffsetY = false;
		isPressed = false;
	}


	public void SetMaxLimitOffsetX(float s)
	{
		maxLimitOffsetX = s;
		setMaxLimitOffsetX = true;
	}

	public void SetMinLimitOffsetX(float s)
	{
		minLimitOffsetX = s;
		setMinLimitOffsetX = true;
	}

	public void SetMaxLimitOffsetY(float s)
	{
		maxLimitOffsetY = s;
		setMaxLimitOffsetY = true;
	}

	public void SetMinLimitOffsetY(float i)
	{
		minLimitOffsetY = i;
		setMinLimitOffsetY = true;
	}


	/// <summary>
	/// 位置イベントクリア
	/// </summary>
    public void ReleaseMouse() 
    {
        // Drops the current gesture: events other than Down are ignored, and HitProcess does
        // nothing until the next Down.
        this.state = LocalState.Inited;
    }

    public void SetSliding()
	{
		this.inertiaFlag = true;
	}

	public void RecordEvent(TouchProcessEvent tpe, Vector2 tp)
	{
        // Moves and releases that arrive without a prior Down, as after construction or
        // ReleaseMouse, are dropped.
        if (this.state == LocalState.Inited && tpe != TouchProcessEvent.Down)
        {
            return;
        }
        
        this.prevEvent = this.latestEvent;
        this.prevPos = this.latestPos;
        this.latestEvent = tpe;
        this.latestPos = tp;

		if (tpe == TouchProcessEvent.Down) 
		{
			counter.Reset();
			this.downPosition = tp;
			this.touchedFlag = true;
		}
		else 
		{
			// Saves the step since the previous recorded position. Tap check: a move of (12,16)
			// squares to exactly 400 and is still a tap; anything farther clears the flag for the
			// rest of the gesture.
			counter.Save(tp - prevPos);
			//タッチ判定
			if (this.touchedFlag) 
			{
				this.touchedFlag = !((this.downPosition - tp).sqrMagnitude > SimpleSlider.TouchRadiusSquare);
			}
		}
        this.state = LocalState.Recoreded;
	}

	public void HitProcess()
	{
        if (this.state == LocalState.Inited)
        {
            return;
        }

        // No event since the last frame: an Up is synthesised at the last position, so a touch
        // whose release is never reported still ends and can count as a tap.
        if (this.state == LocalState.Hit)
        {
            this.RecordEvent(TouchProcessEvent.Up, this.latestPos);
        }

        this.state = LocalState.Hit;

        // A tap or a drag step both need the previous event to be Down or Press.
        if (this.prevEvent != TouchProcessEvent.Down &&
                this.prevEvent != TouchProcessEvent.Press)
        {
            return;
        }

        // A release still near its Down point fires OnTapped and clears the flag instead of
        // moving.
        if (this.latestEvent == TouchProcessEvent.Up &&
            this.touchedFlag
        )
        {
            this.OnTapped(this.latestPos);
            this.touchedFlag = false;
            return;
        }

		if(this.latestEvent != TouchProcessEvent.Press) {
			return;
        }

		this.moveProcess();
	}

	/// <summary>
	/// Ctr_CURSOR_BUTTONなど、タッチ処理をシミュレートするときとか
	/// </summary>
	public void Move(Vector2 diff) {
		// Same staging as EISlider.Move: the next moveProcess applies exactly diff.
		this.prevEvent = this.latestEvent;
		this.prevPos = this.latestPos;
		this.latestEvent = TouchProcessEvent.None;
		this.latestPos   = this.prevPos + diff;
	}

	private void moveProcess()
	{
		// Offsets follow the finger's position change on both axes, each clamped when its limit is
		// set. Example: max 0, min -500, offset -490 and step -30 give -520, clamped to -500.
		this.CurrentOffsetX += this.latestPos.x - this.prevPos.x;
		if (setMaxLimitOffsetX) {
			this.CurrentOffsetX = Mathf.Min(this.CurrentOffsetX, maxLimitOffsetX);
		}
		if (setMinLimitOffsetX) {
			this.CurrentOffsetX = Mathf.Max(this.CurrentOffsetX, minLimitOffsetX);
		}

		this.CurrentOffsetY += this.latestPos.y - this.prevPos.y;
		if (setMaxLimitOffsetY) {
			this.CurrentOffsetY = Mathf.Min(this.CurrentOffsetY, maxLimitOffsetY);
		}
		if (setMinLimitOffsetY) {
			this.CurrentOffsetY = Mathf.Max(this.CurrentOffsetY, minLimitOffsetY);
		}

	}
}

/// <summary>
/// Fixed-size ring of recent movement steps per axis, from which the largest-magnitude step can be
/// read.
/// </summary>
public class DelayCounter2D
{
	private const float ignore = 5.0f; 
	private float[] historyX;
	private float[] historyY;
	private int resetCount;
	private readonly int resetMAX;
	/// <summary>
	/// Next slot to write; wraps to 0 after keepMAX saves.
	/// </summary>
	private int pos;

	/// <summary>
	/// Last saved step; Reset leaves it unchanged.
	/// </summary>
	public Vector2 Latest = Vector2.zero;
	
	public DelayCounter2D(int keepMAX, int reset)
	{
		resetMAX = reset;
		historyX = new float[keepMAX];
		historyY = new float[keepMAX];
		for(var i = 0; i < keepMAX; i++) {
			historyX[i] = 0;
			historyY[i] = 0;
		}
	}
	
	public void Save(Vector2 v)
	{
		historyX[pos] = v.x;
		historyY[pos] = v.y;
		this.Latest = v;
		pos ++;
		pos %= historyX.Length;
		//一定量移動してないとき、リセットする。
		//0付近ということで
		if (Mathf.Abs(v.x) < ignore || Mathf.Abs(v.y) < ignore) {
			this.resetCount++;
			if (this.IsReset) {
				this.Reset ();
			} else {
				this.resetCount = 0;
			}
		}
	}

	public void Reset() {
		this.pos = 0;
		this.resetCount = 0;
		for(var i = 0; i < this.historyX.Length; i++) {
			this.historyX[i] = 0;
			this.historyY[i] = 0;
		}
	}
	
	/// <summary>
	/// Signed step with the largest magnitude; ties keep the earlier slot, and an all-zero history
	/// gives 0. E.g. {3, -8, 5} gives -8.
	/// </summary>
	public float MaxAbsValueX {
		get {
			float max = 0;
			float v;
			foreach(var n in this.historyX) {
				v = (float) n;
				if (Mathf.Abs(max) < Mathf.Abs((float) v)) {
					max = v;
				}
			}
			return max;
		}
	}
	
	/// <summary>
	/// Same as MaxAbsValueX, over the Y history.
	/// </summary>
	public float MaxAbsValueY {
		get {
			float max = 0;
			float v;
			foreach(var n in this.historyY) {
				v = (float) n;
				if (Mathf.Abs(max) < Mathf.Abs((float) v)) {
					max = v;
				}
			}
			return max;
		}
	}

	public bool IsReset {
		get {
			return resetCount >= resetMAX;
		}
	}
}
#endregion
