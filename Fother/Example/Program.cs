// Example for the Fother library: dotnet run --project Fother/Example -- <length> <number>
using System;

// Both arguments must be present and numeric, otherwise indexing or int.Parse throws.
int length = int.Parse(args[0]);
int number = int.Parse(args[1]);
Console.WriteLine(Fother.Utils.GenerateRandomString(length));
Console.WriteLine(Fother.Excel.Math.Fact(number));
