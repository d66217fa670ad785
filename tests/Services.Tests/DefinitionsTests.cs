using System;
using System.Collections.Generic;
using RAMServices.Definitions;
using Xunit;

namespace RAM.Tests
{
    /// <summary>The date and equality rules of 002's data types that their callers rely on.</summary>
    public class DefinitionsTests
    {
        [Fact]
        public void ScheduleDatesAreKeptInUtcAndMinValueStaysUnset()
        {
            var local = new DateTime(2026, 3, 1, 10, 30, 0, DateTimeKind.Local);
            var data = new QuestionnaireScheduleData { CreationDate = local, ExpirationDate = DateTime.MinValue, NextReviewStartDate = local };

            Assert.Equal(local.ToUniversalTime(), data.CreationDate.ToUniversalTime());
            Assert.Equal(DateTimeKind.Local, data.CreationDate.Kind);
            Assert.Equal(DateTime.MinValue, data.ExpirationDate);
            Assert.Equal(local, data.NextReviewStartDate);

            var run = new QuestionnaireScheduleRunData { ReviewStartDate = DateTime.MinValue, ReviewEndDate = local };
            Assert.Equal(DateTime.MinValue, run.ReviewStartDate);
            Assert.Equal(local, run.ReviewEndDate);

            var reminder = new InvitationReminderData { LastReminderSentDate = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc) };
            Assert.Equal(DateTimeKind.Unspecified, reminder.LastReminderSentDate.Kind);
        }

        [Fact]
        public void AssetsAndPropertiesAreEqualByTheirKey()
        {
            var a = new GenericAsset { ObjectGUID = "g1", DisplayName = "one" };
            var b = new GenericAsset { ObjectGUID = "g1", DisplayName = "other name" };
            Assert.True(a.Equals(b));
            Assert.Contains(b, new List<GenericAsset> { a });
            Assert.False(a.Equals(new GenericAsset { ObjectGUID = "g2" }));

            Assert.Equal(new PropertyAssetStructure("Owner"), new PropertyAssetStructure("Owner"));
            Assert.NotEqual(new PropertyAssetStructure("Owner"), new PropertyAssetStructure("Location"));
        }

        [Fact]
        public void ExceptionsAreFoundByQuestionIdWithNullAsEmpty()
        {
            var forQ1 = new List<GenericAsset> { new GenericAsset { ObjectGUID = "g1" } };
            var forNone = new List<GenericAsset>();
            var property = new PropertyAssetStructure("Owner");
            property.ExceptionsPerQuestion = new List<ExceptionsStructure>
            {
                new ExceptionsStructure { QuestionID = "Q1", Exceptions = forQ1 },
                new ExceptionsStructure { QuestionID = null, Exceptions = forNone },
            };

            Assert.Same(forQ1, property.GetExceptionsForQuestion("Q1"));
            Assert.Null(property.GetExceptionsForQuestion("q1"));
            Assert.Same(forNone, property.GetExceptionsForQuestion(""));
        }
    }
}
