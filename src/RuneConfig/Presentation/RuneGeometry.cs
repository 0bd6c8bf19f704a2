/*
 * Holds the window's fixed layout in a 1474 by 930 coordinate space as Box rectangles, plus
 * helpers for hit testing, per-row control placement, scale fitting and slider value mapping. Body
 * and Tabs are read from a RuneLayout constructed with false when the static fields are
 * initialised.
 */
using System;

namespace RuneConfig.Presentation;

/// <summary>Axis-aligned layout rectangle.</summary>
public struct Box
{
    public float X,Y,W,H; public Box(float x,float y,float w,float h){X=x;Y=y;W=w;H=h;} public float Right=>X+W; public float Bottom=>Y+H;
    /// <summary>
    /// Left and top edges are inclusive and right and bottom exclusive, so two boxes that touch
    /// never both claim a point on their shared edge.
    /// </summary>
    public bool Contains(float x,float y)=>x>=X && y>=Y && x<Right && y<Bottom;
    public Box Move(float x,float y)=>new(X+x,Y+y,W,H);
    /// <summary>
    /// Width and height clamp at zero, so an inset larger than half a side yields an empty box at
    /// the shifted origin instead of a negative size.
    /// </summary>
    public Box Inset(float n)=>new(X+n,Y+n,Math.Max(0,W-2*n),Math.Max(0,H-2*n));
    public bool Intersects(Box b)=>X<b.Right && Right>b.X && Y<b.Bottom && Bottom>b.Y;
}

/// <summary>Fixed layout coordinates of the window.</summary>
public static class RuneGeometry
{
    public const float Width=1474,Height=930;
    public static readonly Box Window=new(0,0,Width,Height);
    public static readonly Box Body=new RuneLayout(false).Body;
    public static readonly Box Sidebar=new(16,264,236,564);
    public static readonly Box Search=new(302,22,456,42);
    public static readonly Box SearchText=new(342,32,353,27);
    public static readonly Box Profiles=new(782,22,220,42);
    public static readonly Box Tabs=new RuneLayout(false).Sections;
    public const float RowHeight=64,CompactRowHeight=48,SectionHeight=44,SectionGap=16;
    /// <summary>
    /// Row-relative boxes take the row's top y and offset downward; a row at y=200 puts the control
    /// at 215 to 253.
    /// </summary>
    public static Box Control(float y){ return new Box(1090,y+15,210,38); }
    public static Box Range(float y){ return new Box(990,y+22,210,24); }
    /// <summary>
    /// Scales against a 1536 by 1024 reference using the tighter axis, caps at the requested scale
    /// and never drops below 0.1; a 768 by 1024 area gives min(1, 0.5) = 0.5.
    /// </summary>
    public static float Fit(float w,float h,float requested=1)=>Math.Max(.1f,Math.Min(requested,Math.Min(w/1536,h/1024)));
    /// <summary>
    /// NaN is mapped to min explicitly, since Math.Max and Math.Min would carry it through.
    /// </summary>
    public static float Clamp(float v,float min,float max){ return float.IsNaN(v)?min:Math.Max(min,Math.Min(max,v)); }
    /// <summary>
    /// Leaves a 10-unit margin on each side of the track; with left=990 and width=210, a pointer at
    /// 1095 gives (1095-1000)/190 = 0.5.
    /// </summary>
    public static float SliderValue(float pointer,float left,float width){ return Clamp((pointer-left-10)/(width-20),0,1); }
    public static readonly Box ModTabs=new(390,100,996,42);
    public static readonly Box NewTab=new(1398,102,40,38); public static readonly Box Back=new(298,103,36,36); public static readonly Box Forward=new(340,103,36,36);
    public static readonly Box ConsoleButton=new(28,854,215,35); public static readonly Box SourceButton=new(1260,169,178,36);
    public static readonly Box ConsoleDrawer=new(302,575,1136,267); public static readonly Box ConsoleInput=new(320,788,790,36);
    public static readonly Box Close=new(1400,22,42,42); public static readonly Box Help=new(1212,22,150,42); public static readonly Box Tools=new(1040,22,148,42);
    public static readonly Box Transparency=new(957,874,164,28); public static readonly Box TransparencyReset=new(1179,874,28,28);
    public static readonly Box Footer=new(302,863,1136,45);
    public static Box Star(float y){ return new(1340,y+15,36,38); }
    public static Box Reset(float y){ return new(1392,y+15,36,38); }
}
