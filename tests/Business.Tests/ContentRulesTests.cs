/*
 * Checks content rules of the business layer through its public helpers and objects: OCIL id
 * patterns and their parts, escaping for LIKE, the group check on a content command, hop scoring
 * of a boolean question and the required fields of an audit entry. The tests share no state.
 */
using System;
using Alvovio.AM.Business;
using RAM.IntegrationServices.Interfaces.Exceptions;
using Xunit;

namespace RAM.Tests
{
    /// <summary>The rules that 007's jobs apply before they reach SQL Server.</summary>
    public class ContentRulesTests
    {
        [Fact]
        public void OcilIdsFollowTheOcilPatternAndCarryTheirSequenceNumber()
        {
            // An id fails if its number has a leading zero (":07") or its middle part has a space.
            Assert.True(OcilHelper.IsValidQuestionnaireValuePattern("ocil:org.example:questionnaire:12"));
            Assert.False(OcilHelper.IsValidQuestionnaireValuePattern("ocil:org.example:questionnaire:07"));
            Assert.False(OcilHelper.IsValidQuestionnaireValuePattern("ocil:org example:questionnaire:1"));
            Assert.True(OcilHelper.IsValidTestActionRefValuePattern("ocil:org.example:testaction:3"));
            // A test-action reference also accepts a questionnaire id as its target.
            Assert.True(OcilHelper.IsValidTestActionRefValuePattern("ocil:org.example:questionnaire:3"));
            // With true as the last argument, a mismatch throws a plain Exception instead of
            // returning false; here a choice id is checked as a question id.
            Assert.Throws<Exception>(() => OcilHelper.IsValidOcilPattern(PatternType.QuestionId, "ocil:x:choice:1", true));

            // The id is built from "ocil:", the namespace, the lowercase type word and the number,
            // joined by colons; the asserts after it read each part back and swap 4 for 9.
            string id = OcilHelper.GetOcilIDFromIDNSeqNo("org.example", 4, PatternType.ChoiceGroupId);
            Assert.Equal("ocil:org.example:choicegroup:4", id);
            Assert.Equal(PatternType.QuestionId, OcilHelper.GetTypeFromOcilId("ocil:a:question:1"));
            Assert.Equal(PatternType.ChoiceId, OcilHelper.GetTypeFromOcilId("ocil:a:choice:1"));
            Assert.Equal(4, OcilHelper.GetSequenceNoFromOcilID(id));
            Assert.Equal("ocil:org.example:choicegroup:9", OcilHelper.UpdateSequenceNoInOcilID(id, 9));
            Assert.Equal("org.example", OcilHelper.GetIDFromOcilID(id));
        }

        [Fact]
        public void SearchTextIsEscapedForLikeWithTilde()
        {
            // "~" is the escape character, so each of %, _, ~, [ and ] gets a "~" before it; null
            // becomes an empty string.
            Assert.Equal("50~%~_a~~b~[c~]", OcilHelper.ReplaceSqlChars("50%_a~b[c]"));
            Assert.Equal("", OcilHelper.ReplaceSqlChars(null));
        }

        [Fact]
        public void AContentCommandRefusesACallerOutsideTheRamGroups()
        {
            // This machine's user is in neither RAM_Administrators nor RAM_PowerUsers.
            Assert.Throws<AccessDeniedException>(() => Csla.DataPortal.Execute(new DeleteOcilDocumentCommand { OcilId = "ocil:org.example:questionnaire:1" }));
        }

        [Fact]
        public void AnAnswerThatHopsToATestActionScoresAsFail()
        {
            var boolean = new BooleanQuestion();
            boolean.AddQuestionText("Is the firewall on?", null);
            boolean.WhenTrue = ConditionResult.PASS;
            boolean.SetHopRef("Yes", "ocil:org.example:testaction:2");
            // WhenTrue is PASS, yet a hop from "Yes" to a test action makes that answer score
            // FAIL.
            Assert.Equal(ConditionResult.FAIL, boolean.GetResult("Yes"));
        }

        [Fact]
        public void AuditEntriesNeedCategoryEventAndAddress()
        {
            // Empty and null both count as missing; each required field is blanked on its own
            // while the others stay valid, and the third argument is never blanked.
            Assert.Throws<ArgumentNullException>(() => AuditLogger.Append("", "Login", "c", "127.0.0.1"));
            Assert.Throws<ArgumentNullException>(() => AuditLogger.Append("Security", null, "c", "127.0.0.1"));
            Assert.Throws<ArgumentNullException>(() => AuditLogger.Append("Security", "Login", "c", ""));
        }
    }
}
