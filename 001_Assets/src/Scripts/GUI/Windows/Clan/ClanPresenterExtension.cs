/*
 * Turns a clan's activity pie into chart parts for the activity tab. It makes one slice each for
 * quests, bosses and wars, each with a fixed color. Each slice carries details read by reflection
 * from the public fields of its info object. If every slice value is zero, a single dummy slice
 * replaces all three.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common;
using Data.GameObjects.Clan;
using GameGUI.Windows.Profile;
using UnityEngine;

public static class ClanPresenterExtension
{
    public static List<Chart> getChart(GOClanInfo clan)
    {
        List<Chart> chart = new List<Chart>();

        chart.Add(toChart(clan.activities.pie.quest, GameGUI.GUIConstant.ColorInfo, "events"));
        chart.Add(toChart(clan.activities.pie.boss, GameGUI.GUIConstant.ColorWarning, "bosses"));
        chart.Add(toChart(clan.activities.pie.war, GameGUI.GUIConstant.ColorActionExtra, "wars"));

        // add dummy
        if (chart.has(chart2 => chart2.value != 0f) == false)
        {
            chart.Clear();
            chart.Add(new Chart(GameGUI.GUIConstant.ColorPaltry, 1f, string.Empty, new Chart.ChartDetail[0]) { dummy = true});
        }

        return chart;
    }

    public static Chart toChart(this ClanActivities.Quest item, Color color, string name)
    {
        return new Chart(color, item.value, name, item.info.toChartDetail(name));
    }

    public static Chart toChart(this ClanActivities.Boss item, Color color, string name)
    {
        return new Chart(color, item.value, name, item.info.toChartDetail(name));
    }

    public static Chart toChart(this ClanActivities.War item, Color color, string name)
    {
        return new Chart(color, item.value, name, item.info.toChartDetail(name));
    }

    private static Chart.ChartDetail[] toChartDetail(this System.Object item, string prependToName)
    {
        FieldInfo[] fields = item.GetType().GetFields();
        Chart.ChartDetail[] details = new Chart.ChartDetail[fields.Length];
        for (int i = 0; i < fields.Length; i++)
        {
            FieldInfo field = fields[i];
            System.Object value = field.GetValue(item);
            // A detail name joins the slice name and the field name, so a field x on the war slice
            // gives "wars_x".
            string name = string.Format("{0}_{1}", prependToName, field.Name);
            details[i] = new Chart.ChartDetail(name, value);
        }

        return details;
    }

}
