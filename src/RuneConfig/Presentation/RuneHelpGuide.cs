/*
 * Holds the help guide's bilingual content and draws it onto an IRuneCanvas in two passes. Frame
 * paints the fixed window chrome, the left column of topic buttons, the selected topic's heading
 * and the footer. Content paints that topic's rows as cards inside the scrolled, clipped Viewport,
 * followed by the topic note. Both take the same language flag and selected index and read the
 * topic through Topics, so the index must be valid for that array.
 */
using System;

namespace RuneConfig.Presentation
{
    // Content and drawing for the help guide.
    public static class RuneHelpGuide
    {
        /// <summary>
        /// Fixed rectangles in canvas units. The window spans x 177–1297 and y 65–865. The Viewport
        /// (x 459–1256, y 279–785) sits right of the topic column and below the selected topic's
        /// title and subtitle, which Frame draws at y 202–272.
        /// </summary>
        public static readonly Box Window = new Box(177, 65, 1120, 800);
        public static readonly Box Viewport = new Box(459, 279, 797, 506);
        /// <summary>
        /// Close sits in the top-right corner, its right edge 22 inside the window edge. Done sits
        /// in the footer, below the divider Frame draws at y 799.
        /// </summary>
        public static readonly Box Close = new Box(1239, 85, 36, 36);
        public static readonly Box Done = new Box(1115, 812, 154, 35);
        /// <summary>
        /// Topic buttons are stacked 59 apart and 50 tall, leaving a 9-unit gap. Index 0 starts at
        /// y 198. Index 7, the last of the eight topics in each table, spans y 611–661, just above
        /// the Mac footnotes Frame draws at y 680.
        /// </summary>
        public static Box TopicButton(int index)
        {
            return new Box(197, 198 + index * 59, 222, 50);
        }

        /// <summary>
        /// This is a short factory so the long row tables stay readable. RuneHelpRow parses each
        /// keys string: lines of key chips split by '|'.
        /// </summary>
        private static RuneHelpRow R(string title, string detail, string keys)
        {
            return new RuneHelpRow(title, detail, keys);
        }

        /// <summary>
        /// Russian topics, kept in the same order as English so a selected index points to the
        /// matching topic when the language flag changes. Each topic passes a title, a subtitle, a
        /// note that Content prints under the rows, an icon name for RunePaint.Icon, and its rows.
        /// In a keys string '\n' starts another line of chips, which Content draws as a separate
        /// right-aligned row.
        /// </summary>
        public static readonly RuneHelpTopic[] Russian = new[] {
            new RuneHelpTopic("Основное", "Самые нужные действия — под рукой.", "В справке: колесо или ↑ ↓ — прокрутка. PgUp / PgDn — на страницу.\nHome / End — в начало или конец раздела.", "all-mods", new[] {
                R("Открыть или закрыть окно", "Горячая клавиша по умолчанию.", "F1"),
                R("Вернуться в игру", "Кликните за пределами окна и редакторов.\nУправление вернётся после отпускания кнопки.", "Клик снаружи"),
                R("Закрыть верхнюю панель", "Затем редактор, консоль или всё окно.", "Esc"),
                R("Найти настройку", "По имени мода, разделу, описанию и значению.", "Ctrl / ⌘|F"),
                R("Отменить изменение", "Последний шаг редактирования настройки.", "Ctrl / ⌘|Z"),
                R("Повторить изменение", "Вернуть отменённый шаг.", "Ctrl / ⌘|Y\nCtrl / ⌘|Shift|Z"),
                R("Узнать больше о поле", "Описание, диапазон, значение по умолчанию.", "ⓘ") }),
            new RuneHelpTopic("Отмена и правки", "История изменений настроек, общая для всех вкладок.", "До 100 шагов за текущий запуск игры. Ввод текста не перехватывается.\nЗаблокированное сервером или изменённое извне поле не перезаписывается.", "reset", new[] {
                R("Отменить шаг", "Один проход ползунка — один шаг.", "Ctrl / ⌘|Z"),
                R("Повторить шаг", "Новое изменение очищает историю повтора.", "Ctrl / ⌘|Y\nCtrl / ⌘|Shift|Z"),
                R("Завершить ввод текста", "Выйдите из поля, чтобы отменять его значение.\nЩёлкните по свободному месту окна.", "Клик вне поля"),
                R("Открыть подробный редактор", "Нажмите правой кнопкой на название поля.", "ПКМ"),
                R("Показать описание", "Панель с прокруткой открывается по клику.", "ⓘ"),
                R("Добавить в избранное", "Звезда справа от значения настройки.", "Звезда"),
                R("Сбросить значение", "Кнопка справа от поля; сброс всех — в настройках.", "Сброс"),
                R("Сохранить изменение", "Значения применяются сразу, сохраняет мод.\nКнопка «Применить» не требуется.", "Автоматически") }),
            new RuneHelpTopic("Вкладки", "Несколько модов или разные разделы одного мода.", "Открытые вкладки, их порядок, поиск, разделы и прокрутка\nсохраняются при закрытии окна и после перезапуска игры.", "sidebar", new[] {
                R("Создать вкладку", "Откроется список модов для выбора.", "Ctrl / ⌘|T"),
                R("Закрыть текущую", "Также: × или средняя кнопка на вкладке.", "Ctrl / ⌘|W"),
                R("Вернуть закрытую", "Восстановить последнюю закрытую вкладку.", "Ctrl / ⌘|Shift|T"),
                R("Следующая / предыдущая", "Переключайтесь между открытыми вкладками.", "Ctrl|Tab\nCtrl|Shift|Tab"),
                R("Перейти к номеру", "1–8 — по порядку, 9 — последняя вкладка.", "Ctrl / ⌘|1–9"),
                R("Открыть мод в фоне", "Средняя кнопка или Ctrl / ⌘ + клик по моду.", "Средняя кнопка\nCtrl / ⌘|Клик"),
                R("Открыть и сразу перейти", "Добавьте Shift к открытию мода в фоне.", "Shift|Средняя кнопка\nCtrl / ⌘|Shift|Клик"),
                R("Изменить порядок", "Тяните вкладку за её название.", "Перетаскивание") }),
            new RuneHelpTopic("Назад и вперёд", "Переходы внутри текущей вкладки, как в браузере.", "Это история навигации. Для отмены значений настроек\nиспользуйте Ctrl / ⌘ + Z и Ctrl / ⌘ + Y.", "back", new[] {
                R("Назад / вперёд", "Вернуться к предыдущему моду или разделу.", "Alt|← / →\n⌘|[ / ]"),
                R("Боковые кнопки мыши", "Работают при поддержке устройством и игрой.", "Mouse 4 / 5"),
                R("Жест трекпадом", "Горизонтальный свайп над полями настроек.", "Свайп ← / →"),
                R("Прокрутить вкладки", "Над полосой вкладок жест прокручивает её.\nВертикальный скролл всегда прокручивает список.", "Колесо / трекпад"),
                R("Выбрать раздел", "Вертикальный список сразу справа от модов.", "Клик по разделу") }),
            new RuneHelpTopic("Консоль", "Команды игры с подсказками и историей.", "Консоль Valheim включается на текущую сессию. Команды\nисполняются с обычными правами игры и сервера. devcommands\nприменяется один раз при первом открытии за сессию.", "console", new[] {
                R("Открыть консоль", "Или нажмите «Консоль» внизу списка модов.", "Ctrl / ⌘|`"),
                R("Выполнить команду", "Результат появится в области вывода.\nCtrl+Enter также закроет окно конфига.", "Enter | Ctrl+Enter"),
                R("Дополнить ввод", "Название команды и поддерживаемые аргументы.", "Tab"),
                R("Посмотреть историю", "Выбрать ранее введённую команду.", "↑ / ↓"),
                R("Закрыть консоль", "Черновик и история команд сохраняются.", "Esc") }),
            new RuneHelpTopic("Вид и удобства", "Настройте рабочее пространство под себя.", "Положение окна, прозрачность и свёрнутый список модов сохраняются.\nПока окно открыто, управление персонажем блокируется по настройке.", "settings", new[] {
                R("Переместить окно", "Тяните за свободный фон в любой части окна.\nПоложение сохранится после отпускания мыши.", "Перетаскивание"),
                R("Оставить только иконки", "Кнопка над списком модов разворачивает его.", "Панель модов"),
                R("Настроить прозрачность", "Ползунок внизу: 0–80%. Сброс — до 12%.", "Ползунок"),
                R("Точно менять прозрачность", "Стрелки: шаг 1%. Home / End: границы.", "← / →\nHome / End"),
                R("Вернуть окно на экран", "Или дважды щёлкните по области логотипа.", "Ctrl|F1"),
                R("Восстановить масштаб", "Или трижды щёлкните по области логотипа.", "Shift|F1"),
                R("Масштаб, язык и плотность", "Откройте «Настройки» в верхней панели.", "Настройки"),
                R("Быстро отфильтровать", "Избранное — слева. Изменённые, клавиши\nи расширенные параметры — в настройках.", "Фильтры") }),
            new RuneHelpTopic("Моды и файлы", "Ссылки, локальные файлы и сообщество.", "Иконки берутся из установленных пакетов. Если страницы мода\nне найдены в метаданных, доступны ссылки поиска по площадкам.", "external", new[] {
                R("Открыть страницу мода", "Thunderstore, Nexus или Hexium.", "↗"),
                R("Перейти в Discord SOLTAFEN", "Иконка в правом нижнем углу окна.", "Discord"),
                R("Редактировать файлы", "Настройки → Редактор файлов.\nЭто отдельный редактор, вне истории Ctrl+Z.", "Настройки"),
                R("Обновить список модов", "Повторно собрать доступные настройки.", "Настройки") }),
            new RuneHelpTopic("Профили", "Разные наборы настроек без выхода из игры.", "Переключение очищает историю Ctrl+Z; прежние значения сохраняются\nчерез «До переключения». Некоторые моды требуют перезапуск.", "profiles", new[] {
                R("Создать профиль", "Меню в шапке → Создать. Сохранит текущие\nнастройки доступных модов, кроме Hugin's Desk.", "Профили"),
                R("Быстро переключиться", "Выбери название в меню профилей. При наличии\nправок появится выбор: сохранить или отбросить.", "Клик по имени"),
                R("Посмотреть отличия", "Управление → выбери профиль. Видны будущие\nизменения и недоступные поля.", "Управление"),
                R("Изменить настройки профиля", "Нажми «Редактировать», меняй обычные поля.\nЗатем сохрани изменения через меню профиля.", "Редактировать"),
                R("Переименовать или скопировать", "Действия в нижней части окна управления.", "Управление"),
                R("Удалить профиль", "Удаляется только снимок. Значения в игре\nостанутся; удаление нужно подтвердить.", "Удалить"),
                R("Вернуться к прежним значениям", "Восстановить снимок перед переключением.\nСерверные блокировки продолжают действовать.", "До переключения") }),
        };

        /// <summary>
        /// English topics; the eight entries and their icon names match the Russian table position
        /// by position, since Frame and Content index both tables with the same selected value.
        /// </summary>
        public static readonly RuneHelpTopic[] English = new[] {
            new RuneHelpTopic("Essentials", "Everyday controls, a keystroke away.", "In this guide: wheel or ↑ ↓ to scroll. PgUp / PgDn to turn a page.\nHome / End jump to the beginning or end of a topic.", "all-mods", new[] {
                R("Open or close the window", "Default shortcut.", "F1"),
                R("Return to the game", "Click outside the window and its editors.\nControls resume after releasing the button.", "Click outside"),
                R("Close the top panel", "Then the editor, console or entire window.", "Esc"),
                R("Find a setting", "Search mod, section, description or value.", "Ctrl / ⌘|F"),
                R("Undo a change", "Revert the last setting edit.", "Ctrl / ⌘|Z"),
                R("Redo a change", "Restore the step you just undid.", "Ctrl / ⌘|Y\nCtrl / ⌘|Shift|Z"),
                R("Learn about a field", "Description, range and default value.", "ⓘ") }),
            new RuneHelpTopic("Undo & editing", "Setting history is shared across all tabs.", "Up to 100 steps for this game session. Text input keeps its own shortcuts.\nServer-locked or externally changed settings are never overwritten.", "reset", new[] {
                R("Undo a step", "One slider drag counts as one step.", "Ctrl / ⌘|Z"),
                R("Redo a step", "A new edit clears the redo history.", "Ctrl / ⌘|Y\nCtrl / ⌘|Shift|Z"),
                R("Finish typing", "Leave the field before undoing its value.\nClick an empty area of the window.", "Click outside"),
                R("Open the detailed editor", "Right-click the setting name.", "Right-click"),
                R("Read field information", "Click to open a scrollable information panel.", "ⓘ"),
                R("Add a favorite", "Use the star beside the value.", "Star"),
                R("Restore the default", "Reset beside the field; reset visible in Settings.", "Reset"),
                R("Save a change", "Values apply immediately and are saved by the mod.\nNo Apply button is needed.", "Automatic") }),
            new RuneHelpTopic("Tabs", "Keep several mods or sections of one mod open.", "Open tabs, their order, search, sections and scroll positions survive\nclosing the window and restarting the game.", "sidebar", new[] {
                R("Create a tab", "Choose a mod from the picker.", "Ctrl / ⌘|T"),
                R("Close the current tab", "Also: × or middle-click on the tab.", "Ctrl / ⌘|W"),
                R("Reopen a closed tab", "Restore the last closed tab.", "Ctrl / ⌘|Shift|T"),
                R("Next / previous tab", "Cycle through open tabs.", "Ctrl|Tab\nCtrl|Shift|Tab"),
                R("Select a tab by number", "1–8 select by position; 9 selects the last tab.", "Ctrl / ⌘|1–9"),
                R("Open a mod in the background", "Middle-click or Ctrl / ⌘ + click a mod.", "Middle-click\nCtrl / ⌘|Click"),
                R("Open and activate a mod", "Hold Shift while opening in the background.", "Shift|Middle-click\nCtrl / ⌘|Shift|Click"),
                R("Reorder tabs", "Drag a tab by its title.", "Drag") }),
            new RuneHelpTopic("Back & forward", "Navigation within the current tab, like a browser.", "This is navigation history. To undo or redo setting values instead,\nuse Ctrl / ⌘ + Z and Ctrl / ⌘ + Y.", "back", new[] {
                R("Go back / forward", "Return to the previous mod or section.", "Alt|← / →\n⌘|[ / ]"),
                R("Mouse thumb buttons", "When supported by your device and the game.", "Mouse 4 / 5"),
                R("Trackpad gesture", "Swipe horizontally over the setting fields.", "Swipe ← / →"),
                R("Scroll the tab strip", "Over tabs, the gesture scrolls the strip.\nVertical scrolling always scrolls the list.", "Wheel / trackpad"),
                R("Select a section", "Use the vertical list beside the mods.", "Click section") }),
            new RuneHelpTopic("Console", "Game commands with suggestions and history.", "Valheim console is enabled for this session. Commands use normal game\nand server permissions. devcommands is applied once on the first\nconsole opening each game session.", "console", new[] {
                R("Open the console", "Or use Console below the mod list.", "Ctrl / ⌘|`"),
                R("Run a command", "See the result in the output area.\nCtrl+Enter also closes the configuration window.", "Enter | Ctrl+Enter"),
                R("Complete input", "Command names and supported arguments.", "Tab"),
                R("Browse command history", "Recall a previously entered command.", "↑ / ↓"),
                R("Close the console", "Your draft and command history are saved.", "Esc") }),
            new RuneHelpTopic("Layout & comfort", "Make the workspace your own.", "Position, transparency and the collapsed mod list are saved.\nCharacter input is blocked while open, according to your settings.", "settings", new[] {
                R("Move the window", "Drag empty space anywhere in the window.\nIts position is saved when you release.", "Drag"),
                R("Show only mod icons", "The button above mods expands the list again.", "Mod panel"),
                R("Set transparency", "Footer slider: 0–80%. Reset restores 12%.", "Slider"),
                R("Adjust transparency precisely", "Arrow keys: 1%. Home / End: minimum / maximum.", "← / →\nHome / End"),
                R("Restore window position", "Or double-click the logo area.", "Ctrl|F1"),
                R("Restore interface scale", "Or triple-click the logo area.", "Shift|F1"),
                R("Scale, language and density", "Open Settings in the top header.", "Settings"),
                R("Filter settings", "Favorites on the left; changed, keybinds\nand advanced settings in the Settings menu.", "Filters") }),
            new RuneHelpTopic("Mods & files", "Package pages, local files and the community.", "Icons come from installed packages. When a mod's metadata has no\nverified package page, labelled marketplace search links are provided.", "external", new[] {
                R("Open a mod page", "Thunderstore, Nexus or Hexium.", "↗"),
                R("Visit SOLTAFEN Discord", "The icon in the bottom right of the window.", "Discord"),
                R("Edit config files", "Settings → File editor.\nThis editor is outside the setting undo history.", "Settings"),
                R("Refresh the mod list", "Collect the available settings again.", "Settings") }),
            new RuneHelpTopic("Profiles", "Different setting presets without leaving the game.", "Switching clears Ctrl+Z history; use Before last switch to recover values.\nSome mods require a restart to use changed settings.", "profiles", new[] {
                R("Create a profile", "Header menu → Create. Captures available mod\nsettings, excluding Hugin's Desk preferences.", "Profiles"),
                R("Switch quickly", "Choose a name in the profile menu. Unsaved edits\ncan be saved or discarded before switching.", "Click name"),
                R("Review differences", "Manage → choose a profile. See the changes\nand any unavailable fields before applying.", "Manage"),
                R("Edit profile values", "Use Edit settings, then edit ordinary fields.\nSave changes from the profile menu when done.", "Edit settings"),
                R("Rename or duplicate", "Actions are at the bottom of the manager.", "Manage"),
                R("Delete a profile", "Only the snapshot is removed. Current game\nvalues stay unchanged; confirmation is required.", "Delete"),
                R("Recover previous values", "Restore the snapshot from before switching.\nServer locks still apply.", "Before last switch") }),
        };

        /// <summary>
        /// Picks the table by language alone and returns the shared static array itself, so any
        /// change made through the result is seen by every later call.
        /// </summary>
        public static RuneHelpTopic[] Topics(bool russian)
        {
            return russian ? Russian : English;
        }

        /// <summary>
        /// Draws everything outside the scrolled viewport. selected both highlights one topic
        /// button and picks the heading text, so it must be 0 to 7 or topics[selected] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Frame(IRuneCanvas c, bool russian, int selected)
        {
            // The window background and border come first so every later fill and text lands on
            // top of them.
            RunePaint.Outline(c, Window, "#1D1D1D", 16, "#414141");
            c.Text(russian ? "Управление и возможности" : "Controls & features", new Box(209, 92, 960, 40), 28, "#E6E6E6", "heading");
            c.Text(russian ? "Всё, что нужно для удобной работы с конфигами." : "A quick reference for your configuration workspace.", new Box(210, 138, 960, 26), 16, "#AAAAAA");
            RunePaint.Icon(c, "close", Close.Inset(9), null);
            // Horizontal divider under the heading, 20 in from each window edge (x 197–1277). Then
            // a vertical divider at x 437 from y 198 to 784 separates the topic buttons, which end
            // at x 419, from the content column.
            c.Fill(new Box(197, 177, 1080, 1), "#414141");
            c.Fill(new Box(437, 198, 1, 586), "#414141");
            var topics = Topics(russian);
            // One button per topic in table order; only the selected one gets a rounded highlight,
            // and its icon and title switch to the brighter colour.
            for (int i = 0; i < topics.Length; i++)
            {
                Box b = TopicButton(i);
                bool active = selected == i;
                if (active) c.Round(b, "#333333", 9);
                // The icon is a 21-unit square inset 14 from the button's top-left. The title
                // starts 47 in, right of the icon, and is 55 narrower than the button (222 - 55 =
                // 167).
                RunePaint.Icon(c, topics[i].Icon, new Box(b.X + 14, b.Y + 14, 21, 21), active ? "#E6E6E6" : "#AAAAAA");
                c.Text(topics[i].Title, new Box(b.X + 47, b.Y + 14, b.W - 55, 27), 16, active ? "#E6E6E6" : "#AAAAAA");
            }
            // These footnotes at y 680 and 706 stay inside the topic column, below the last
            // button's bottom at 661.
            c.Text(russian ? "⌘ — Command на Mac" : "⌘ means Command on Mac", new Box(209, 680, 216, 25), 13, "#AAAAAA");
            c.Text(russian ? "Ctrl работает и на Mac." : "Ctrl also works on Mac.", new Box(209, 706, 216, 25), 13, "#AAAAAA");
            // The title and subtitle are drawn here, above Viewport, so they stay still while
            // Content scrolls the rows beneath them.
            RuneHelpTopic t = topics[selected];
            c.Text(t.Title, new Box(467, 202, 781, 35), 24, "#E6E6E6", "heading");
            c.Text(t.Subtitle, new Box(467, 245, 781, 27), 16, "#AAAAAA");
            // Footer divider at y 799, just above the Esc hint at y 819 and the Done button at y
            // 812.
            c.Fill(new Box(197, 799, 1080, 1), "#414141");
            c.Text(russian ? "Esc — закрыть справку" : "Esc closes this guide", new Box(209, 819, 600, 26), 14, "#AAAAAA");
            RunePaint.Outline(c, Done, "#333333", 7, "#414141");
            // The label box reuses Done's X and width and moves down 7, so the 26-tall centred
            // text sits in the middle of the 35-tall button.
            c.Text(russian ? "Понятно" : "Got it", new Box(Done.X, Done.Y + 7, Done.W, 26), 16, "#E6E6E6", align: "center");
        }

        /// <summary>
        /// Draws the selected topic's rows as stacked cards shifted up by scroll; a scroll of 0
        /// puts the first card's top at Viewport.Y (279). Every row advances y by its Height plus
        /// an 8-unit gap whether drawn or not. The note after the last card therefore lands in the
        /// same scrolled place whichever cards were visible. Nothing here limits scroll, so a value
        /// past the content leaves the viewport empty.
        /// </summary>
        public static void Content(IRuneCanvas canvas, bool russian, int selected, float scroll)
        {
            RuneHelpTopic topic = Topics(russian)[selected];
            float y = Viewport.Y - scroll;
            // Clip to Viewport before drawing so cards partly scrolled past either edge are cut
            // off; the PopClip at the end must match this push.
            canvas.PushClip(Viewport);
            foreach (RuneHelpRow r in topic.Rows)
            {
                // Cards are inset 8 from each side of the viewport, giving x 467 and width 781.
                Box card = new Box(Viewport.X + 8, y, Viewport.W - 16, r.Height);
                // Cards wholly outside the viewport are skipped; the clip handles the ones that
                // straddle an edge.
                if (card.Intersects(Viewport))
                {
                    canvas.Round(card, "#262626", 9);
                    canvas.Text(r.Title, new Box(card.X + 18, y + 13, 450, 29), 18, "#E6E6E6", font: "heading", align: "left");
                    Lines(canvas, r.Detail, new Box(card.X + 18, y + 41, 450, r.Height - 41), 15, "#AAAAAA", 20);
                    // Centres the key block vertically, taking n lines of chips at a 32-unit
                    // stride as n*32 - 4 tall. For a card 90 tall with two lines, cy = y + (90 -
                    // 60) / 2 = y + 15.
                    float cy = y + (r.Height - (r.Keys.Length * 32 - 4)) / 2f;
                    foreach (string[] combo in r.Keys)
                    {
                        float total = 0f;
                        // First pass only measures the combo: each chip's width plus a 6-unit gap.
                        foreach (string key in combo) total += KeyWidth(key) + 6;
                        // Right-aligns the combo: adding back one gap makes the last chip end
                        // exactly 18 in from the card's right edge. For 'Ctrl / ⌘' (82 wide) and
                        // 'F' (28 wide), total is 122 and kx starts at Right - 134. The first chip
                        // ends at Right - 52, and the F chip spans Right - 46 to Right - 18.
                        float kx = card.Right - 18 - total + 6;
                        foreach (string key in combo)
                        {
                            float kw = KeyWidth(key);
                            Box chip = new Box(kx, cy, kw, 27);
                            canvas.Round(chip, "#323232", 5);
                            canvas.Stroke(chip, "#4A4A4A", 5);
                            // The text box starts 4 below the chip's top so the size-14 label sits
                            // near the middle of the 27-tall chip.
                            canvas.Text(key, new Box(kx, cy + 4, kw, 23), 14, "#E6E6E6", align: "center");
                            kx += kw + 6;
                        }
                        // Each further line of the same row sits 32 lower, leaving a 5-unit gap
                        // between 27-tall chips.
                        cy += 32;
                    }
                }
                y += r.Height + 8;
            }
            // The note starts 12 below the end of the last card's gap and is inset 15 on each
            // side. It is drawn even when off-screen, leaving the clip to hide it.
            Lines(canvas, topic.Note, new Box(Viewport.X + 15, y + 12, Viewport.W - 30, 100), 14, "#AAAAAA", 22);
            canvas.PopClip();
        }

        /// <summary>
        /// Estimates chip width from character count: 8 per character plus 18 of padding, never
        /// under 28. 'F' gives 26, raised to 28; 'Esc' gives 42; the 8-character 'Ctrl / ⌘' gives
        /// 82.
        /// </summary>
        private static float KeyWidth(string key)
        {
            return Math.Max(28, key.Length * 8 + 18);
        }

        /// <summary>
        /// Draws text one '\n'-separated line at a time, each in a box lineHeight + 2 tall,
        /// stepping down by lineHeight. Only the box's X, Y and W are read, so its height does not
        /// limit how many lines are drawn.
        /// </summary>
        private static void Lines(IRuneCanvas c, string text, Box box, int size, string color, float lineHeight)
        {
            foreach (string line in text.Split('\n'))
            {
                c.Text(line, new Box(box.X, box.Y, box.W, lineHeight + 2), size, color);
                box.Y += lineHeight;
            }
        }
    }
}
