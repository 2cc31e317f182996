<%-- Stand-in for the filter's user check page, which the installer copies into the site. --%>
<%@ Page Language="C#" %>
