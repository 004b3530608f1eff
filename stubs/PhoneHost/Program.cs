// The phone host: a console "phone" that runs the app. Usage: PhoneHost [DATABASE_FILE]; then type
// commands (type N text, tap N, check N, select N, scan CODE, photo FILE, answer BUTTON, quit).
using PhoneHost;

using var phone = new Phone(args.Length > 0 ? args[0] : "sealcheck.db");
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    int crashes = phone.Crashes.Count;
    Console.Write(phone.Do(line));
    foreach (var ex in phone.Crashes.Skip(crashes)) Console.WriteLine("!! the app crashed: " + ex);
}
