/*
 * Draws the config profile interface onto an IRuneCanvas using fixed pixel boxes and hex colours,
 * and picks Russian or English text by the ru flag. Header paints a compact bar in
 * RuneGeometry.Profiles. MenuFrame and Item draw a popup list laid out by RuneProfileMenuLayout.
 * The remaining methods fill the large window whose regions are the public Box fields. Within each
 * method, later canvas calls cover earlier ones, so backgrounds are painted before icons and text.
 */
namespace RuneConfig.Presentation {
public static class RuneProfilePaint {
 /// <summary>
 /// Boxes read as x, y, width, height. The window spans 197 to 1277, and Close ends at
 /// 1225+34=1259. That leaves the same 18 pixel margin as List's left edge at 215.
 /// </summary>
 public static readonly Box Window=new Box(197,100,1080,740), Close=new Box(1225,118,34,34), List=new Box(215,193,239,535), Create=new Box(215,754,239,39),
  Changes=new Box(483,432,750,286), Apply=new Box(483,266,178,40), Edit=new Box(675,266,178,40), Save=new Box(867,266,366,40),
  Rename=new Box(483,754,155,39), Duplicate=new Box(650,754,155,39), Delete=new Box(817,754,135,39), Restore=new Box(964,754,269,39),
  NameWindow=new Box(462,280,550,310), NameField=new Box(488,367,498,40), NameCancel=new Box(670,526,148,40), NameSave=new Box(834,526,152,40);
 /// <summary>
 /// A null name falls back to the generic title. The text stops 80 pixels short of the right edge,
 /// leaving room for the 6 by 6 dirty dot at Right-38 (radius 3 makes it round) and the chevron at
 /// Right-27.
 /// </summary>
 public static void Header(IRuneCanvas c,string name,bool dirty,bool ru){var r=RuneGeometry.Profiles;RunePaint.Outline(c,r,"#262626",7,"#414141");RunePaint.Icon(c,"profiles",new Box(r.X+12,r.Y+12,19,19),"#AAAAAA");c.Text(name??(ru?"Профили":"Profiles"),new Box(r.X+41,r.Y+11,r.W-80,27),16,"#E6E6E6","body","left");if(dirty)c.Round(new Box(r.Right-38,r.Y+18,6,6),"#E6E6E6",3,1);RunePaint.Icon(c,"chevron-down",new Box(r.Right-27,r.Y+12,18,18),null);}
 public static void MenuFrame(IRuneCanvas c,bool ru,int count){var layout=new RuneProfileMenuLayout(count);RunePaint.Popup(c,layout.Menu,ru?"Профили конфигов":"Config profiles");Button(c,layout.Create,ru?"+ Создать":"+ Create");Button(c,layout.Manage,ru?"Управление":"Manage");c.Text(ru?"Выбор профиля применит его настройки.":"Selecting a profile applies its settings.",layout.Note,12,"#AAAAAA","body","left");}
 /// <summary>
 /// The selection background is drawn first so the check mark and text sit on top. The detail line
 /// is drawn only when it is non-empty.
 /// </summary>
 public static void Item(IRuneCanvas c,Box r,string name,string detail,bool active,bool selected,bool dirty){if(selected)c.Round(r,"#333333",7,1);if(active)RunePaint.Icon(c,"check",new Box(r.X+10,r.Y+12,18,18),null);c.Text(name+(dirty?" •":""),new Box(r.X+36,r.Y+9,r.W-48,26),16,active?"#E6E6E6":"#AAAAAA","body","left");if(!string.IsNullOrEmpty(detail))c.Text(detail,new Box(r.X+36,r.Y+35,r.W-48,21),12,"#AAAAAA","body","left");}
 /// <summary>
 /// The three one pixel fills are divider lines. One runs under the title at y 177, one between the
 /// list (which ends at 215+239=454) and the detail column at 483, and one above the button row at
 /// 754.
 /// </summary>
 public static void Frame(IRuneCanvas c,bool ru){RunePaint.Outline(c,Window,"#1D1D1D",16,"#414141");c.Text(ru?"Профили конфигов":"Config profiles",new Box(223,125,960,40),27,"#E6E6E6","heading","left");RunePaint.Icon(c,"close",Close.Inset(8),null);c.Fill(new Box(215,177,1044,1),"#414141",1);c.Fill(new Box(467,193,1,535),"#414141",1);c.Fill(new Box(215,737,1044,1),"#414141",1);Button(c,Create,ru?"+ Новый профиль":"+ New profile");c.Text(ru?"Профили меняют настройки модов. Интерфейс и вкладки сохраняются отдельно.":"Profiles change mod settings. Your interface and tabs are stored separately.",new Box(223,809,1030,24),13,"#AAAAAA","body","left");}
 public static void Heading(IRuneCanvas c,string name,string subtitle){c.Text(name,new Box(483,195,750,36),24,"#E6E6E6","heading","left");c.Text(subtitle,new Box(483,234,750,24),14,"#AAAAAA","body","left");}
 /// <summary>
 /// Cards are 242 wide on a 254 step, which gives 12 pixel gaps. The third card spans 991 to 1233,
 /// the same right edge as Changes.
 /// </summary>
 public static void Stats(IRuneCanvas c,bool ru,int ready,int unchanged,int unavailable){var labels=ru?new[]{"Изменится","Без изменений","Недоступно"}:new[]{"Will change","Unchanged","Unavailable"};var values=new[]{ready,unchanged,unavailable};for(int i=0;i<3;i++){var r=new Box(483+i*254,326,242,70);c.Round(r,"#262626",9,1);c.Text(values[i].ToString(),new Box(r.X+16,r.Y+10,64,32),23,"#E6E6E6","heading","left");c.Text(labels[i],new Box(r.X+16,r.Y+43,210,22),13,"#AAAAAA","body","left");}c.Text(ru?"ИЗМЕНЕНИЯ ПРИ ПЕРЕКЛЮЧЕНИИ":"CHANGES ON SWITCH",new Box(483,409,750,20),12,"#AAAAAA","body","left");}
 /// <summary>
 /// A null before or after value shows as an em dash. The title is kept 205 pixels short so it
 /// never reaches the right-aligned status text in the last 190 pixels.
 /// </summary>
 public static void Change(IRuneCanvas c,Box r,string title,string mod,string before,string after,string status,bool unavailable){c.Round(r,"#262626",7,1);c.Text(title,new Box(r.X+14,r.Y+9,r.W-205,25),16,"#E6E6E6","body","left");c.Text(status,new Box(r.Right-190,r.Y+11,175,23),12,"#AAAAAA","body","right");c.Text(mod,new Box(r.X+14,r.Y+36,r.W-28,20),12,"#AAAAAA","body","left");c.Text(before??"—",new Box(r.X+14,r.Y+60,280,24),14,"#AAAAAA","body","left");c.Text("→",new Box(r.X+308,r.Y+60,24,24),14,"#AAAAAA","body","left");c.Text(after??"—",new Box(r.X+347,r.Y+60,r.W-362,24),14,unavailable?"#AAAAAA":"#E6E6E6","body","left");}
 public static void Button(IRuneCanvas c,Box r,string title,bool enabled=true){RunePaint.Outline(c,r,enabled?"#262626":"#1D1D1D",7,"#414141");c.Text(title,new Box(r.X+8,r.Y+10,r.W-16,27),15,enabled?"#E6E6E6":"#777777","body","center");}
 /// <summary>
 /// A non-null error replaces the hint in the same box. The 48 character hint matches the limit in
 /// RuneProfileLibrary.CheckedName.
 /// </summary>
 public static void NameForm(IRuneCanvas c,bool ru,string title,string description,string error){RunePaint.Popup(c,NameWindow,title);c.Text(description,new Box(488,336,498,24),14,"#AAAAAA","body","left");RunePaint.Outline(c,NameField,"#262626",7,"#414141");c.Text(error??(ru?"Название: до 48 символов.":"Name: up to 48 characters."),new Box(488,424,498,72),14,"#AAAAAA","body","left");Button(c,NameCancel,ru?"Отмена":"Cancel");Button(c,NameSave,ru?"Сохранить":"Save");}
}
}
