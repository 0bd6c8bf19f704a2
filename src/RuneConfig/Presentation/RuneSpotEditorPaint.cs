/*
 * Paints the fixed 820 by 430 setting editor: the window outline, the heading, the owner and
 * section line, the setting title, an outlined Value box with nothing drawn inside, the status
 * text, and three labelled buttons.
 */
namespace RuneConfig.Presentation {
public static class RuneSpotEditorPaint {
 public static readonly Box Window=new Box(0,0,820,430), Value=new Box(24,216,772,82), Back=new Box(24,371,164,36), Reload=new Box(526,371,120,36), Save=new Box(660,371,136,36);
 public static void Shell(IRuneCanvas c,string title,string owner,string section,string status){
  RunePaint.Outline(c,Window,"#1D1D1D",14,"#414141");
  // String concatenation turns a null owner or section into empty text, so the separator still
  // shows.
  c.Text("Edit setting",new Box(24,18,690,30),20,"#E6E6E6","heading","left");c.Text(owner+" · "+section,new Box(66,65,730,28),14,"#AAAAAA","body","left");
  c.Text(title,new Box(24,108,772,36),21,"#E6E6E6","body","left");RunePaint.Outline(c,Value,"#262626",8,"#414141");c.Text(status,new Box(24,309,772,44),13,"#AAAAAA","body","left");
  RunePaint.Outline(c,Back,"#262626",7,"#414141");c.Text("Back to search",new Box(33,379,145,23),14,"#E6E6E6","body","left");
  RunePaint.Outline(c,Reload,"#262626",7,"#414141");c.Text("Reload",new Box(545,379,85,23),14,"#E6E6E6","body","left");
  RunePaint.Outline(c,Save,"#262626",7,"#414141");c.Text("Save",new Box(702,379,64,23),14,"#E6E6E6","body","left");
 }
}
}
