/*
 * Asks the language model a free question, or asks it about a list of article titles.
 */
namespace BitcoinNews.Services.Interfaces;

public interface IAIService
{
    Task<string> AskQuestionAsync(string question);
    Task<string> AnalyzeNewsAsync(List<string> titles);
}
