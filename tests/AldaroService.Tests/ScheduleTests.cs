using System;
using System.Reflection;
using Xunit;
using Service = global::Aldaro.Aldaro;
using TaskClass = global::Aldaro.TaskClass;

namespace AldaroService.Tests
{
    /// <summary>
    /// The service's CalculateNextRun for each scheduler type, called in-process on the built
    /// service class with fixed dates (the running service counts from the current time only).
    /// </summary>
    public class ScheduleTests
    {
        // 14 December 2026 is a Monday.
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        /// <summary>
        /// CalculateNextRun is a private instance method. If it is renamed or made static,
        /// GetMethod returns null and every test fails at Invoke.
        /// </summary>
        private static readonly MethodInfo Calculate = typeof(Service).GetMethod("CalculateNextRun", BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly Service service = new Service();

        [Fact]
        public void IntervalAddsItsTimeOfDayAndManualNeverRuns()
        {
            var task = new TaskClass { SchedulerType = 0, SchedulerType0_ExecuteEvery = new TimeSpan(1, 30, 0).Ticks };
            // From 23:30, the 1:30 interval crosses midnight: Monday 23:30 + 1:30 = Tuesday 01:00.
            Assert.Equal(Monday.AddDays(1).AddHours(1), Next(task, Monday.AddHours(23).AddMinutes(30)));
            // Whole days in the interval are dropped.
            task.SchedulerType0_ExecuteEvery = new TimeSpan(2, 0, 15, 0).Ticks;
            // 2 days 0:15 adds only its 0:15, so 10:00 becomes 10:15.
            Assert.Equal(Monday.AddHours(10).AddMinutes(15), Next(task, Monday.AddHours(10)));

            task.SchedulerType = 4;
            // SchedulerType 4 never runs, and default(DateTime) is what "no run" looks like.
            Assert.Equal(default(DateTime), Next(task, Monday.AddHours(10)));
        }

        [Fact]
        public void DailyRunsTodayUntilItsTimeThenTomorrow()
        {
            var task = new TaskClass { SchedulerType = 1, SchedulerType1_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            Assert.Equal(Monday.AddHours(10), Next(task, Monday.AddHours(9)));
            // A time exactly equal to the run time still counts as today. One second later moves
            // it to tomorrow.
            Assert.Equal(Monday.AddHours(10), Next(task, Monday.AddHours(10)));
            Assert.Equal(Monday.AddDays(1).AddHours(10), Next(task, Monday.AddHours(10).AddSeconds(1)));
        }

        [Fact]
        public void WeeklyRunsOnTheNextChosenDay()
        {
            var task = new TaskClass { SchedulerType = 2, SchedulerType2_ExecuteAt = new TimeSpan(10, 0, 0).Ticks, SchedulerType2_Day3 = true };
            // Only Day3 is chosen. From Monday 12:00, the next run is Monday + 2 days at 10:00.
            Assert.Equal(Monday.AddDays(2).AddHours(10), Next(task, Monday.AddHours(12)));
            // Day7 is Sunday.
            task.SchedulerType2_Day3 = false;
            task.SchedulerType2_Day7 = true;
            // From Saturday 12:00 (Monday + 5), Sunday 10:00 is Monday + 6.
            Assert.Equal(Monday.AddDays(6).AddHours(10), Next(task, Monday.AddDays(5).AddHours(12)));

            // Today chosen: today until the time has passed, then the next chosen day.
            task.SchedulerType2_Day7 = false;
            task.SchedulerType2_Day1 = true;
            Assert.Equal(Monday.AddHours(10), Next(task, Monday.AddHours(9)));
            // Monday is the only chosen day and its time has passed, so a full week is added.
            Assert.Equal(Monday.AddDays(7).AddHours(10), Next(task, Monday.AddHours(11)));
            task.SchedulerType2_Day4 = true;
            Assert.Equal(Monday.AddDays(3).AddHours(10), Next(task, Monday.AddHours(11)));

            // The in-day repeat holds while it stays on the same day.
            task.SchedulerType2_ExecuteEveryEnabled = true;
            task.SchedulerType2_ExecuteEvery = new TimeSpan(2, 0, 0).Ticks;
            // The repeat counts from the given time, not from ExecuteAt: 11:00 + 2h = 13:00, not
            // 12:00.
            Assert.Equal(Monday.AddHours(13), Next(task, Monday.AddHours(11)));
            // 23:00 + 2h would cross midnight, so the next chosen day (Thursday) is used instead.
            Assert.Equal(Monday.AddDays(3).AddHours(10), Next(task, Monday.AddHours(23)));

            var none = new TaskClass { SchedulerType = 2, SchedulerType2_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            // With no day chosen there is no next run.
            Assert.Equal(default(DateTime), Next(none, Monday));
        }

        [Fact]
        public void MonthlyRunsOnTheChosenDayOrTheLastDay()
        {
            // Day values are 0-based: 4 is the 5th.
            var task = new TaskClass { SchedulerType = 3, SchedulerType3_Day = 4, SchedulerType3_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            Assert.Equal(new DateTime(2026, 12, 5, 10, 0, 0), Next(task, new DateTime(2026, 12, 3, 8, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 5, 10, 0, 0), Next(task, new DateTime(2026, 12, 5, 9, 0, 0)));
            // Unlike Daily, exactly 10:00 on the chosen day already moves on to the next month.
            Assert.Equal(new DateTime(2027, 1, 5, 10, 0, 0), Next(task, new DateTime(2026, 12, 5, 10, 0, 0)));
            Assert.Equal(new DateTime(2027, 1, 5, 10, 0, 0), Next(task, Monday));
            task.SchedulerType3_ExecuteEveryEnabled = true;
            task.SchedulerType3_ExecuteEvery = new TimeSpan(3, 0, 0).Ticks;
            // 11:00 + 3h = 14:00 on the same day.
            Assert.Equal(new DateTime(2026, 12, 5, 14, 0, 0), Next(task, new DateTime(2026, 12, 5, 11, 0, 0)));

            // 31 is the last day of the month.
            var last = new TaskClass { SchedulerType = 3, SchedulerType3_Day = 31, SchedulerType3_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            Assert.Equal(new DateTime(2026, 11, 30, 10, 0, 0), Next(last, new DateTime(2026, 11, 10)));
            Assert.Equal(new DateTime(2026, 12, 31, 10, 0, 0), Next(last, new DateTime(2026, 12, 31, 9, 0, 0)));
            Assert.Equal(new DateTime(2027, 1, 31, 10, 0, 0), Next(last, new DateTime(2026, 12, 31, 11, 0, 0)));
            // From just past the November run, the next last day is 31 December.
            Assert.Equal(new DateTime(2026, 12, 31, 10, 0, 0), Next(last, new DateTime(2026, 11, 30, 10, 0, 1)));
            // February 2027 has 28 days; after its run, March's last day is the 31st.
            Assert.Equal(new DateTime(2027, 3, 31, 10, 0, 0), Next(last, new DateTime(2027, 2, 28, 10, 0, 1)));

            // A day the month lacks gives that month's last day, once; then the chosen day again.
            var thirtieth = new TaskClass { SchedulerType = 3, SchedulerType3_Day = 29, SchedulerType3_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            // Day 29 is the 30th, which February 2027 lacks, so it runs on the 28th.
            Assert.Equal(new DateTime(2027, 2, 28, 10, 0, 0), Next(thirtieth, new DateTime(2027, 2, 10)));
            Assert.Equal(new DateTime(2027, 3, 30, 10, 0, 0), Next(thirtieth, new DateTime(2027, 2, 28, 10, 0, 1)));
            var thirtyFirst = new TaskClass { SchedulerType = 3, SchedulerType3_Day = 30, SchedulerType3_ExecuteAt = new TimeSpan(10, 0, 0).Ticks };
            Assert.Equal(new DateTime(2027, 5, 31, 10, 0, 0), Next(thirtyFirst, new DateTime(2027, 4, 30, 10, 0, 1)));
        }

        private DateTime Next(TaskClass task, DateTime from)
        {
            // Invoke boxes the DateTime result. Exceptions thrown inside arrive wrapped in
            // TargetInvocationException.
            return (DateTime)Calculate.Invoke(service, new object[] { task, from });
        }
    }
}
