<%@ WebService Language="C#" Class="NorthwindService.SampleService" %>
