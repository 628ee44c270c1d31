/*
 * Languages a translator can work in, each with an explicit number that does not follow the
 * alphabetical declaration order.
 */
namespace Dalrania.Text
{
	public enum TranslatableLanguage
	{
		Arabic = 1, Bulgarian = 2, Chinese = 4, Croatian = 26, Czech = 5, Danish = 6, Dutch = 19, English = 9,
		Finnish = 11, French = 12, German = 7, Greek = 8, Hindi = 57, Italian = 16, Japanese = 17, Korean = 18,
		Norwegian = 20, Polish = 21, Portuguese = 22, Romanian = 24, Russian = 25, Spannish = 10, Swedish = 29,
	}
}
