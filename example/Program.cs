// Loads the scene, then runs the commands read from standard input, one a line, printing what each shows.
var scene = new Scene();
string line;
while ((line = System.Console.ReadLine()) != null)
{
    var shown = scene.Run(line.Trim());
    if (shown.Length > 0) System.Console.WriteLine(shown);
}
